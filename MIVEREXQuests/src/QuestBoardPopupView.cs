/*
 * Shows quests on a fixed grid of pre-placed buttons and lets a controller user highlight and open
 * one. Init must run first: it gives each button the selection callback, hides it, caches its
 * RectTransform and subscribes to input-state changes and the enable event. OnOpen activates the
 * view, clears and hides every button, then shows one button per quest flagged as on the board, at
 * a slot computed from the quest's board position. Highlight and OpenSelectedQuestView share
 * _selectedQuestIndex, and highlighting only takes effect under controller input.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace MIVEREX.Quests
{
    public class QuestBoardPopupView : MonoBehaviour
    {
        /// <summary>
        /// Invoked from OnEnable; the listener from Init is attached only in Init, so an enable
        /// before Init reaches no caller-supplied listener.
        /// </summary>
        private ALVETRO.Event _onQuestBoardEnabled = new (false);
        
        [SerializeField] private List<QuestBoardButton> questBoardButtons;

        /// <summary>
        /// Only the x component is read, as the number of slots per row in OnOpen's index formula.
        /// </summary>
        private int2 _questSettingsQuestBoardSizeLimit;
        private List<RectTransform> _questBoardButtonRects;
        private int _selectedQuestIndex;

        public IReadOnlyList<RectTransform> QuestBoardButtonRects => _questBoardButtonRects;

        private void OnEnable()
        {
            _onQuestBoardEnabled?.Invoke();
        }

        public void Init(Action<string> onQuestSelected, Action onQuestBoardEnabled, int2 questSettingsQuestBoardSizeLimit)
        {
            _questSettingsQuestBoardSizeLimit = questSettingsQuestBoardSizeLimit;
            // Filled in the same order as questBoardButtons, so an index means the same button in
            // both lists.
            _questBoardButtonRects = new List<RectTransform>(questBoardButtons.Count);
            foreach (var button in questBoardButtons)
            {
                button.Init(onQuestSelected);
                button.Hide();
                var rect = button.GetComponent<RectTransform>();
                _questBoardButtonRects.Add(rect);
            }
            Input.OnInputStateChanged.AddListener(OnInputStateChanged);
            _onQuestBoardEnabled.AddVoidListener(onQuestBoardEnabled);
        }

        private void OnInputStateChanged(Input.InputStateChangedData state)
        {
            if (state.CurrentInputState == Input.InputState.Controller)
            {
                // On a switch to controller input, the first active button is highlighted; with
                // none active the index is -1 and Highlight only clears the selection.
                Highlight(GetFirstVisibleQuestButtonIndex());
            }
        }
        
        public void OnOpen(List<QuestState> currentQuestStates)
        {
            gameObject.SetActive(true);
            // Clears any highlight left from the previous opening before the board is rebuilt.
            DeselectAllButtons();
            foreach (var button in questBoardButtons)
            {
                button.Hide();
            }
            for (var i = 0; i < currentQuestStates.Count; i++)
            {
                if (currentQuestStates[i].IsOnTheBoard)
                {
                    var quest = QuestsDatabase.GetQuestByID(currentQuestStates[i].QuestID);                    
                    // With a size limit x of 4 and a quest position of (2, 1), the slot is 2 * 4 +
                    // 1 = 9.
                    var buttonIndex = quest.PositionOnTheBoard.x * _questSettingsQuestBoardSizeLimit.x + quest.PositionOnTheBoard.y;

                    // Throwing stops the loop, so quests after the bad one are not displayed
                    // during this opening.
                    if (buttonIndex >= questBoardButtons.Count || buttonIndex < 0)
                    {
                        throw new IndexOutOfRangeException("Quest with ID " + currentQuestStates[i].QuestID +
                                                           " has position out of range of available buttons.");
                    }

                    questBoardButtons[buttonIndex].Display(quest.QuestTitle, quest.QuestDescriptionShort,
                        quest.QuestID, currentQuestStates[i].state,
                        QuestViewController.GetColorForQuestType(quest.Type));
                    if (currentQuestStates[i].HasNewObjective && currentQuestStates[i].IsOnTheBoard)
                    {
                        questBoardButtons[buttonIndex].ShowNewObjectiveIndicator();
                    }
                    else
                    {
                        questBoardButtons[buttonIndex].HideNewObjectiveIndicator();
                    }
                }
            }
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public void Deinit()
        {
            foreach (var button in questBoardButtons)
            {
                button.Deinit();
            }
            Input.OnInputStateChanged.RemoveListener(OnInputStateChanged);
        }

        public void Highlight(int buttonIndex)
        {
            DeselectAllButtons();
            // The range check uses the rect list, whose count equals the button count after Init.
            if (buttonIndex is < 0 || buttonIndex >= _questBoardButtonRects.Count ||
                Input.CurrentInputState != Input.InputState.Controller)
            {
                return;
            }
            // Kept until the next successful Highlight; OpenSelectedQuestView reads it, and it is
            // 0 before any highlight.
            _selectedQuestIndex = buttonIndex;
            questBoardButtons[buttonIndex].SetSelected(true);
        }

        public int GetFirstVisibleQuestButtonIndex()
        {
            for (var i = 0; i < questBoardButtons.Count; i++)
            {
                // Visibility is the button's own active flag, not its active state in the
                // hierarchy.
                if (questBoardButtons[i].gameObject.activeSelf)
                {
                    return i;
                }
            }
            return -1;
        }

        public void OpenSelectedQuestView()
        {
            questBoardButtons[_selectedQuestIndex].Click();
        }

        private void DeselectAllButtons()
        {
            foreach (var button in questBoardButtons)
            {
                button.SetSelected(false);
            }
        }
    }
}
