/*
 * One selectable entry in the notes list. Init caches the required AlvetroButton and routes its
 * clicks into a string event that carries the note id last given to Display. Display and Hide flip
 * the visibility of the button and of two configurable object lists in opposite directions.
 * NotesPopupView also calls OnButtonClicked directly when the primary input action fires.
 */
using ALVETRO;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MIVEREX.Journal
{
    [RequireComponent(typeof(AlvetroButton))]
    public class NoteButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI noteTitleDisplayed;
        [SerializeField] private TextMeshProUGUI noteContentDisplayed;

        [SerializeField] private List<GameObject> elementsToDisplay;
        [SerializeField] private List<GameObject> elementsToHide;
        
        private Event<string> _onNoteSelected = new Event<string>(false);

        private string _noteTitle;
        private string _noteId;
        private AlvetroButton _button;

        public void Init(System.Action<string> onNoteSelected)
        {
            // RequireComponent ensures this lookup finds a button on the same object.
            _button = GetComponent<AlvetroButton>();
            _onNoteSelected.AddListener(onNoteSelected);
            _button.OnClick.AddVoidListener(OnButtonClicked);
        }

        public void Display(string noteContent, string noteTitle, string noteId)
        {
            _noteTitle = noteTitle;
            _noteId = noteId;
            noteTitleDisplayed.text = noteTitle;
            noteContentDisplayed.text = noteContent;
            
            gameObject.SetActive(true);
            
            // elementsToDisplay is switched on and elementsToHide switched off here; Hide does the
            // reverse.
            foreach (GameObject obj in elementsToDisplay)
            {
                obj.SetActive(true);
            }
            
            foreach (GameObject obj in elementsToHide)
            {
                obj.SetActive(false);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            
            foreach (GameObject obj in elementsToDisplay)
            {
                obj.SetActive(false);
            }
            
            foreach (GameObject obj in elementsToHide)
            {
                obj.SetActive(true);
            }
        }

        public void OnButtonClicked()
        {
            // Raises the id from the most recent Display call. Before any Display, the id is null.
            _onNoteSelected.Invoke(_noteId);
        }

        /// <summary>
        /// Both events are cleared, so Init must run again before clicks are delivered.
        /// </summary>
        public void Deinit()
        {
            _onNoteSelected.Clear();
            _button.OnClick.Clear();
        }
    }
}
