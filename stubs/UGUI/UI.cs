// Stand-in for Unity UI's UnityEngine.UI controls (Graphic, Image, RawImage, Text, Selectable, Button, Slider, ScrollRect, CanvasScaler, LayoutRebuilder): value holders with their events; nothing is drawn, nor laid out but by GridLayoutGroup (LayoutGroup.cs).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Material m_Material;

        public Color color { get; set; } = Color.white;

        /// <summary>Never null: a default material until one is set, as in Unity.</summary>
        public virtual Material material
        {
            get => m_Material ??= new Material { name = "Default UI Material" };
            set => m_Material = value;
        }
    }

    public class Image : Graphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Clamped to [0, 1].</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (sprite != null && transform is RectTransform rectTransform)
                rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        public bool IsInteractable() => interactable;
    }

    /// <summary>onClick listeners run when the host or a test invokes onClick, or clicks through OnPointerClick (only while active and interactable).</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    /// <summary>value is clamped to [minValue, maxValue] (rounded when wholeNumbers); a change raises onValueChanged.</summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;

        public SliderEvent onValueChanged { get; } = new SliderEvent();
        public bool wholeNumbers { get; set; }

        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    /// <summary>Scroll positions as stored values (0 = bottom/left, 1 = top/right).</summary>
    public class ScrollRect : MonoBehaviour
    {
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }

    public class CanvasScaler : MonoBehaviour { }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
