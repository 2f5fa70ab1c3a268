using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.GameSettings
{
    /// <summary>
    /// Settings row that steps through a fixed list of options.
    /// </summary>
    public class DiscreteOptionView : OptionView
    {
        [SerializeField] OptionSelector optionSelector;

        public override void Initialize(List<Option> options, Option selectedOption, System.Action<Option> onSelectionChanged)
        {
            optionSelector.Initialize(options, selectedOption, onSelectionChanged);
        }

        public override void OnSelectNext()
        {
            optionSelector.SelectNext();
        }

        public override void OnSelectPrevious()
        {
            optionSelector.SelectPrevious();
        }

        /// <summary>
        /// A locked row hides its arrows and markers.
        /// </summary>
        protected override void OnChangedInteractableState()
        {
            optionSelector.SetChangeWidgetsActive(IsInteractable);
        }
    }
}
