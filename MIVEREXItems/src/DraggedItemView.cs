/*
 * Shows the icon of the item being dragged and moves it to the positions it is given, tracking
 * whether it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Items
{
    /// <summary>
    /// The icon that follows the pointer while an item is dragged.
    /// </summary>
    public class DraggedItemView : MonoBehaviour
    {
        [SerializeField] private Image iconImage;

        /// <summary>
        /// Records the last value passed to SetVisible, which is also applied to the GameObject's
        /// active state.
        /// </summary>
        private bool _isVisible;

        public bool IsVisible => _isVisible;
        /// <summary>
        /// Taken from the transform's position, and the conversion to Vector2 drops z.
        /// </summary>
        public Vector2 Position => transform.position;
        /// <summary>
        /// Null when the object's transform is not a RectTransform.
        /// </summary>
        public RectTransform RectTransform => transform as RectTransform;

        public void SetVisible(bool visible)
        {
            _isVisible = visible;
            gameObject.SetActive(visible);
        }

        public void SetContent(Item item)
        {
            iconImage.sprite = ItemDatabase.GetItemSettings(item.Definition).Icon;
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }
    }
}
