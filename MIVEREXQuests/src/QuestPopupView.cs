/*
 * Fills the popup from the quest database and the player's quest state, shows it and then tells
 * the opened listeners. Close hides it and then tells the close listeners. Init must run before
 * Open or Close: it wires both listener events, the close button, and a handler for the
 * QuestBoardPopup input region. Deinit clears the listeners and detaches the button.
 */
using System;
using System.Text;
using ALVETRO;
using TMPro;
using UnityEngine;

namespace MIVEREX.Quests
{
    /// <summary>
    /// One quest's text and the progress of its visible objectives. Closes on its button or the
    /// Close action while the QuestBoardPopup region is on top.
    /// </summary>
    public class QuestPopupView : MonoBehaviour
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private TMP_Text objectivesText;
        [SerializeField] private AlvetroButton closeButton;

        private readonly ALVETRO.Event _onClose = new ALVETRO.Event(false);
        private readonly Event<QuestState> _onOpened = new Event<QuestState>(false);

        public void Init(Action onClose, Action<QuestState> onOpened)
        {
            _onClose.AddVoidListener(onClose);
            _onOpened.AddListener(onOpened);
            closeButton.OnClick.AddVoidListener(Close);

            Input.RegisterRegionHandler(Input.InputRegion.QuestBoardPopup, new InputRegionHandler
            {
                HandleInput = actions =>
                {
                    if (actions.Close.WasPerformedThisFrame())
                        Close();
                }
            });
        }

        public void Open(QuestState state)
        {
            QuestData data = QuestsDatabase.GetQuestByID(state.QuestID);
            titleText.text = data.QuestTitle;
            descriptionText.text = data.QuestDescription;

            var objectives = new StringBuilder();
            // If the visible set index is past the quest's last objective set, the objectives text
            // is left empty.
            if (data.ObjectiveSets.Count > state.VisibleObjectiveSetIndex)
            {
                var set = data.ObjectiveSets[state.VisibleObjectiveSetIndex].Objectives;
                // The loop stops when either the set's objectives or the state's goals run out, so
                // it never reads an objective or a goal past its end.
                for (int i = 0; i < set.Count && i < state.CurrentObjectivesGoal.Length; i++)
                {
                    // Progress is capped at the goal, so 7 done of a goal of 5 shows as "5/5".
                    int progress = Mathf.Min(state.CurrentObjectivesProgress[i], state.CurrentObjectivesGoal[i]);
                    objectives.Append(set[i].Description).Append(' ')
                        .Append(progress).Append('/').Append(state.CurrentObjectivesGoal[i]).Append('\n');
                }
            }
            objectivesText.text = objectives.ToString();

            // The popup is made active before the listeners run, so they see it open.
            gameObject.SetActive(true);
            _onOpened.Invoke(state);
        }

        /// <summary>
        /// Hides first, then notifies, so the listener can remove the input region.
        /// </summary>
        public void Close()
        {
            gameObject.SetActive(false);
            _onClose.Invoke();
        }

        public void Deinit()
        {
            _onClose.Clear();
            _onOpened.Clear();
            closeButton.OnClick.RemoveVoidListener(Close);
        }
    }
}
