using UnityEngine;
using UnityEngine.EventSystems;

namespace MIVEREX.Items
{
    /// <summary>
    /// Shows the item's name over its target while the pointer is over it.
    /// </summary>
    public class ItemInfoHoverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform _target;
        private ItemDefinition _item;

        public void Init(RectTransform target, ItemDefinition item)
        {
            _target = target;
            _item = item;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            TooltipInfoHoverView.SetContent(_item);
            TooltipInfoHoverView.Show(_target);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TooltipInfoHoverView.Hide();
        }
    }
}
