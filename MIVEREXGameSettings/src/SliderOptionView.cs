/*
 * Adapts a SliderSelector to the option-row interface, forwarding Initialize and left and right
 * moves to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.GameSettings
{
    public class SliderOptionView : OptionView
    {
        [SerializeField] SliderSelector sliderSelector;

        public override void Initialize(List<Option> options, Option selectedOption, System.Action<Option> onSelectionChanged)
        {
            // Only the first option is used and its Payload must be a boxed float; selectedOption
            // is not read.
            sliderSelector.Initialize(options[0], (float)options[0].Payload, onSelectionChanged);
        }
        
        public override void OnSelectNext()
        {
            sliderSelector.SelectNext();
        }

        public override void OnSelectPrevious()
        {
            sliderSelector.SelectPrevious();
        }
    }
}
