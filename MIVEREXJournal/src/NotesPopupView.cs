/*
 * Lists the player's notes in a fixed set of NoteButton slots, with a highlight driven by a
 * navigation graph. Init readies each button, hides it and caches its RectTransform in the same
 * order, so graph node ids index both lists. The controller calls Open, then builds a graph from
 * NoteButtonRects and passes it to InitializeWithNavigationGraph. HandleInput forwards input to
 * that graph and triggers the highlighted note on the primary action. Close drops the graph and
 * raises the closed event.
 */
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.DayNightCycle;
using MIVEREX.Equipment;
using TMPro;
using UnityEngine;
using MIVEREX.SurvivedStreak;

namespace MIVEREX.Journal
{
    public class NotesPopupView : MonoBehaviour
    {
        [SerializeField] private List<NoteButton> noteButtons;
        [SerializeField] private AlvetroButton closeButton;
        [SerializeField] private RectTransform highlightRectTransform;

        /// <summary>
        /// Same order and count as noteButtons, so the rect at index i belongs to button i.
        /// </summary>
        private List<RectTransform> _noteButtonRects;

        public IReadOnlyList<RectTransform> NoteButtonRects => _noteButtonRects;

        private ALVETRO.Event _onNotesPopupClosed = new ALVETRO.Event(false);
        private NavigationGraph _navigationGraph;
        /// <summary>
        /// -1 means nothing has been selected yet; graph node ids overwrite it.
        /// </summary>
        private int _selectedButtonIndex = -1;

        public void Init(System.Action<string> onNoteSelected, System.Action onNotesPopupClosed)
        {
            _onNotesPopupClosed.AddVoidListener(onNotesPopupClosed);
            closeButton.OnClick.AddVoidListener(Close);

            // Initialize rect transforms list
            _noteButtonRects = new List<RectTransform>(noteButtons.Count);

            foreach (var button in noteButtons)
            {
                button.Init(onNoteSelected);
                button.Hide();
                RectTransform rt = button.GetComponent<RectTransform>();
                _noteButtonRects.Add(rt);
            }

            Input.RegisterRegionHandler(Input.InputRegion.NotesPopup, new InputRegionHandler()
            {
                HandleInput = HandleInput
            });
        }

        /// <summary>
        /// Fills the slots in order. With 3 notes and 5 buttons, slots 0 to 2 show notes and slots
        /// 3 and 4 are hidden. Notes beyond the slot count get no button.
        /// </summary>
        public void Open(List<string> notes)
        {
            gameObject.SetActive(true);

            for (int i = 0; i < noteButtons.Count; i++)
            {
                if (i < notes.Count)
                {
                    var noteData = JournalDatabase.GetNote(notes[i]);
                    noteButtons[i].Display(noteData.NoteContent, noteData.NoteTitle, noteData.Id);
                    noteButtons[i].gameObject.SetActive(true);
                }
                else
                {
                    noteButtons[i].Hide();
                    noteButtons[i].gameObject.SetActive(false);
                }
            }
        }

        public void InitializeWithNavigationGraph(NavigationGraph navigationGraph)
        {
            // A null graph hides the highlight and returns without changing _navigationGraph.
            if (navigationGraph == null)
            {
                // Hide highlight if no rect transforms configured
                highlightRectTransform.gameObject.SetActive(false);
                return;
            }

            _navigationGraph = navigationGraph;
            _navigationGraph.SelectDefaultNode();
        }

        public void OnNodeSelected(int nodeId)
        {
            _selectedButtonIndex = nodeId;
            HighlightSelection(nodeId);
        }

        private void HighlightSelection(int index)
        {
            // Ids outside the rect list are ignored, and the highlight stays where it was.
            if (index >= 0 && index < _noteButtonRects.Count)
            {
                RectTransform selectedRect = _noteButtonRects[index];
                // Move highlight (using RectTransform) to the same position as the selected button
                highlightRectTransform.position = selectedRect.position;
            }
        }

        /// <summary>
        /// Close runs first and clears the graph, so in a frame with a close press the ?. call
        /// skips navigation. The primary action still uses the last selected index in that frame.
        /// </summary>
        private void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            // Close
            if (actions.Close.WasPerformedThisFrame())
            {
                Close();
            }
            if (actions.UIActionPrimary.WasPerformedThisFrame() && _selectedButtonIndex >= 0)
            {
                noteButtons[_selectedButtonIndex].OnButtonClicked();
            }
            
            _navigationGraph?.HandleInput(actions);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            // Dropping the graph stops HandleInput from forwarding navigation until a new graph is
            // supplied.
            _navigationGraph = null;
            _onNotesPopupClosed?.Invoke();
        }

        public void Deinit()
        {
            closeButton.OnClick.Clear();
            _onNotesPopupClosed.Clear();
            foreach (NoteButton button in noteButtons)
            {
                button.Deinit();
            }
        }
    }
}
