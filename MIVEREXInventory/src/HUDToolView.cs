/*
 * Drives a UI tool display: it sets the icon sprite, shows or hides the root object while
 * remembering that state, and sets the durability fill. The almost-broken marker turns on when the
 * fill is at or below the threshold, so a fill of 0.3 shows it at the default threshold of 0.3.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Inventory
{
    public class HUDToolView : MonoBehaviour
    {
        [SerializeField] private GameObject mainGameObject;
        [SerializeField] private Image mainIcon;
        [SerializeField] private Image durabilityIndicatorFill;
        [SerializeField] private GameObject almostBrokenIndicator;
        [SerializeField, Range(0f, 1f)] private float almostBrokenThreshold = 0.3f;

        private bool isVisible;


        public bool IsVisible => isVisible;


        public void SetIcon(Sprite icon)
        {
            mainIcon.sprite = icon;
        }

        public void SetVisible(bool visible)
        {
            isVisible = visible;
            mainGameObject.SetActive(visible);
        }

        public void SetDurabilityFill(float amount)
        {
            durabilityIndicatorFill.fillAmount = amount;
            almostBrokenIndicator.SetActive(amount <= almostBrokenThreshold);
        }
    }
}
