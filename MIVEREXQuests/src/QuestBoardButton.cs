/*
 * A quest-board slot showing one quest's title, short description, colour and completion marker.
 * When its AlvetroButton is clicked, it reports its quest id to the listener given in Init.
 * Display stores the id and shows the slot; Hide clears the id, so a click on a hidden slot
 * reports nothing. Init must come before Display and Click, and Deinit removes both the listener
 * and the button hookup.
 */
using System;
using ALVETRO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Quests
{
    /// <summary>
    /// One slot of the quest board; a click reports the quest shown on it.
    /// </summary>
    [RequireComponent(typeof(AlvetroButton))]
    public class QuestBoardButton : MonoBehaviour
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text shortDescriptionText;
        [SerializeField] private Image background;
        [SerializeField] private GameObject completedMarker;
        [SerializeField] private GameObject newObjectiveIndicator;
        [SerializeField] private GameObject selectionHighlight;

        /// <summary>
        /// Carries the quest id from Click to the listener added in Init.
        /// </summary>
        private readonly Event<string> _onQuestSelected = new Event<string>(false);
        private AlvetroButton _button;
        private string _questID;

        public void Init(Action<string> onQuestSelected)
        {
            _button = GetComponent<AlvetroButton>();
            _onQuestSelected.AddListener(onQuestSelected);
            _button.OnClick.AddVoidListener(Click);
        }

        public void Display(string title, string shortDescription, string questID,
                            PixelCrushers.DialogueSystem.QuestState state, Color color)
        {
            _questID = questID;
            titleText.text = title;
            shortDescriptionText.text = shortDescription;
            background.color = color;
            // The marker shows only in the Success state; every other state hides it.
            completedMarker.SetActive(state == PixelCrushers.DialogueSystem.QuestState.Success);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            _questID = null;
            gameObject.SetActive(false);
        }

        public void ShowNewObjectiveIndicator() => newObjectiveIndicator.SetActive(true);

        public void HideNewObjectiveIndicator() => newObjectiveIndicator.SetActive(false);

        public void SetSelected(bool selected) => selectionHighlight.SetActive(selected);

        public void Click()
        {
            // A null id, meaning the slot was never displayed or has been hidden, makes a click do
            // nothing.
            if (_questID != null) _onQuestSelected.Invoke(_questID);
        }

        public void Deinit()
        {
            _onQuestSelected.Clear();
            // Needs Init to have run, since _button is fetched there.
            _button.OnClick.RemoveVoidListener(Click);
        }
    }
}
