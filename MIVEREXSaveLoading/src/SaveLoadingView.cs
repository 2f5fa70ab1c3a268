/*
 * Turns the saving indicator object on or off; SaveLoadingViewController drives it.
 */
using UnityEngine;

namespace MIVEREX.SaveLoading
{
    public class SaveLoadingView : MonoBehaviour
    {
        [SerializeField] private GameObject savingIndicator;

        public void SetIndicatorVisible(bool visible)
        {
            savingIndicator.SetActive(visible);
        }
    }
}
