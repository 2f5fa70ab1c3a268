/*
 * Shows a protection level as a row of indicator images, filling the first value images and
 * emptying the rest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Inventory
{
    public class TemperatureProtectionView : MonoBehaviour
    {
        [SerializeField] private List<Image> protectionIndicators;
        [SerializeField] private Sprite protectionIndicatorEmptySprite;
        [SerializeField] private Sprite protectionIndicatorFullSprite;

        public void SetProtection(int value)
        {
            for (int i = 0; i < protectionIndicators.Count; i++)
            {
                // With five images and a value of 3, images 0 to 2 are full and images 3 and 4 are
                // empty; a value of zero or less empties them all.
                protectionIndicators[i].sprite = i < value ? protectionIndicatorFullSprite : protectionIndicatorEmptySprite;
            }
        }
    }
}
