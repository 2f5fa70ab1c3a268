using UnityEngine;
using UnityEngine.EventSystems;

namespace MIVEREX.Items
{
    /// <summary>
    /// Shows a text tooltip over its target while the pointer is over it.
    /// </summary>
    public class CustomInfoHoverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform _target;
        private string _text;

        public void Init(RectTransform target, string text)
        {
            _target = target;
            _text = text;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            TooltipInfoHoverView.SetContent(_text);
            TooltipInfoHoverView.Show(_target);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TooltipInfoHoverView.Hide();
        }
    }
}
