/*
 * Binds a UI slider to one Option: any value change, from SelectNext, SelectPrevious or dragging,
 * is written into the option's Payload, reported through the callback and shown in the label with
 * a suffix.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.GameSettings
{
    public class SliderSelector : MonoBehaviour
    {
        [SerializeField] Slider slider;
        [SerializeField] TextMeshProUGUI valueLabel;
        [SerializeField] string suffix = "%";
        [SerializeField] float step = 0.1f;

        System.Action<Option> _onSelectionChanged;
        Option _option;

        void Awake()
        {
            slider.onValueChanged.AddListener(current =>
            {
                _option.Payload = current;
                _onSelectionChanged?.Invoke(_option);
                UpdateValueLabel();
            });
        }

        public void Initialize(Option boundOption, float currentValue, System.Action<Option> onSelectionChanged)
        {
            _option = boundOption;
            // The option is bound before the value is set because the change listener writes into
            // _option; the new callback is stored afterwards, so a change made here reaches only
            // an earlier callback, if any.
            slider.value = currentValue;
            _onSelectionChanged = onSelectionChanged;
            UpdateValueLabel();
        }

        void UpdateValueLabel()
        {
            var value = slider.value;
            
            // Example: 0.5 on a fractional slider shows 0.50% with the default suffix; 75 on a
            // whole-number slider shows 75%.
            if (slider.wholeNumbers)
                valueLabel.text = $"{Mathf.RoundToInt(value)}{suffix}";
            else
                valueLabel.text = $"{value:0.00}{suffix}";
        }

        public void SelectNext()
        {
            // The slider clamps the value to its range, so stepping past either end stops at the
            // limit.
            slider.value += step;
        }
        
        public void SelectPrevious()
        {
            slider.value -= step;
        }
    }
}
