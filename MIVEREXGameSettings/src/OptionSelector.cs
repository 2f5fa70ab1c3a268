/*
 * Shows one discrete setting as a value label, previous and next buttons and one marker per
 * choice, with only the selected choice's marker lit. Initialize rebuilds the markers and stores
 * the change callback; SelectOption moves the index within bounds, redraws and reports the chosen
 * Option. Redraws also follow enabling and language changes so localized labels stay current, and
 * are skipped while the object is inactive or has no entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVEREX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.GameSettings
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Option group that the game settings popup uses.
    /// </summary>
    public enum OptionGroup
    {
        Language,
        Resolution,
        VSync,
        FrameLimiter,
        ScreenMode,
        MasterVolume,
        MusicVolume,
        SFXVolume
    }

    /// <summary>
    /// Data container for an option.
    /// </summary>
    public class Option
    {
        public OptionGroup Group;
        public string DisplayNameKey;
        /// <summary>
        /// When set, shown as is instead of looking up DisplayNameKey in localization.
        /// </summary>
        public string DisplayValue;
        /// <summary>
        /// Slider rows hold a boxed float here, which SliderSelector overwrites as the slider
        /// moves.
        /// </summary>
        public object Payload;
    }
        
    public class OptionSelector : MonoBehaviour
    {
        [SerializeField] ChoiceMarker choiceMarkerPrefab;
        [SerializeField] RectTransform choiceMarkersContainer;
        [SerializeField] Button prevButton;
        [SerializeField] Button nextButton;
        [SerializeField] TextMeshProUGUI valueLabel;
        
        /// <summary>
        /// Index into _entries; kept in range by Initialize and SelectOption whenever there is at
        /// least one entry.
        /// </summary>
        int _selectedOptionIndex;
        
        /// <summary>
        /// Each option paired with its marker instance, in the order given to Initialize.
        /// </summary>
        readonly List<(Option, ChoiceMarker)> _entries = new List<(Option, ChoiceMarker)>();

        Action<Option> _onSelectionChanged;
        
        void Awake()
        {
            prevButton.onClick.AddListener(SelectPrevious);
            nextButton.onClick.AddListener(SelectNext);
            LocalizationController.OnLanguageChanged.AddListener(OnLanguageChanged);
        }

        // The controller outlives this row's scene, so the listener goes with the row.
        void OnDestroy() => LocalizationController.OnLanguageChanged.RemoveListener(OnLanguageChanged);

        void OnLanguageChanged(string _) => RefreshWidgets();
        
        /// <summary>
        /// Catches up on changes made while inactive, since RefreshWidgets skips them then.
        /// </summary>
        void OnEnable()
        {
            RefreshWidgets();
        }
        public void SetChangeWidgetsActive(bool active)
        {
            prevButton.gameObject.SetActive(active);
            nextButton.gameObject.SetActive(active);
            choiceMarkersContainer.gameObject.SetActive(active);
        }

        public void Initialize(List<Option> options, Option selectedOption, Action<Option> onSelectionChanged)
        {
            ClearCurrentMarkers();
            _selectedOptionIndex = -1;

            for (int i = 0; i < options.Count; i++)
            {
                var option = options[i];
                // Matched by reference, so an equal but separate Option object does not count as
                // selected.
                if (ReferenceEquals(option, selectedOption))
                    _selectedOptionIndex = i;
                
                var choiceMarker = Instantiate(choiceMarkerPrefab, choiceMarkersContainer);
                _entries.Add((option, choiceMarker));
            }

            // Example: a selectedOption missing from three options logs a warning and selects
            // index 0; with no options the index is 0 but RefreshWidgets skips on the count check.
            if (_selectedOptionIndex == -1)
            {
                Debug.LogWarning($"Could not find selected option {selectedOption} in options.", this);
                _selectedOptionIndex = 0;
            }
            
            _onSelectionChanged = onSelectionChanged;
            RefreshWidgets();
            // Rebuilt right away so the new markers are laid out this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(choiceMarkersContainer);
        }

        public void SelectNext()
        {
            SelectOption(_selectedOptionIndex + 1);
        }
        
        public void SelectPrevious()
        {
            SelectOption(_selectedOptionIndex - 1);
        }
        
        /// <summary>
        /// Out-of-range indices are ignored, so the list does not wrap: with three options at index
        /// 2, SelectNext asks for 3 and nothing happens. A valid index always reports its option,
        /// even when unchanged.
        /// </summary>
        public void SelectOption(int index)
        {
            if (index < 0 || index >= _entries.Count)
                return;
            
            _selectedOptionIndex = index;
            RefreshWidgets();
            _onSelectionChanged.Invoke(_entries[index].Item1);
        }

        void RefreshWidgets()
        {
            if (!(gameObject.activeInHierarchy && _entries.Count > 0))
                return;

            for (int i = 0; i < _entries.Count; i++)
                _entries[i].Item2.SetActive(i == _selectedOptionIndex);

            var (option, _) = _entries[_selectedOptionIndex];
            if (option.DisplayValue != null)
                valueLabel.text = option.DisplayValue;
            else
                valueLabel.text = LocalizationController.GetLocalizedString(option.DisplayNameKey);

            // Example with three options: index 0 disables previous, index 2 disables next, index
            // 1 enables both.
            nextButton.interactable = _selectedOptionIndex < _entries.Count - 1;
            prevButton.interactable = _selectedOptionIndex > 0;
        }
        
        void ClearCurrentMarkers()
        {
            // DestroyImmediate removes old markers at once, so the layout rebuild in Initialize no
            // longer sees them as children.
            foreach (var tuple in _entries)
                DestroyImmediate(tuple.Item2.gameObject);
            _entries.Clear();
        }
    }
}
