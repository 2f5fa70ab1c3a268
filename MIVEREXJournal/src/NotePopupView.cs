/*
 * A full-view popup for a single note. Init wires the close button and registers a NotePopup input
 * handler that closes the popup on the Close action. Both paths go through Close, which hides the
 * popup and raises the close event the controller uses to remove the NotePopup input region. Open
 * only activates the popup and sets its texts.
 */
using ALVETRO;
using TMPro;
using UnityEngine;


namespace MIVEREX.Journal
{
    public class NotePopupView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI noteContentDisplyed;
        [SerializeField] private TextMeshProUGUI noteTitleDisplyed;
        [SerializeField] private AlvetroButton closeButton;

        private ALVETRO.Event _onCloseNote = new ALVETRO.Event(false);

        public void Init(System.Action onCloseNoteAction)
        {
            _onCloseNote.AddVoidListener(onCloseNoteAction);
            closeButton.OnClick.AddVoidListener(Close);

            Input.RegisterRegionHandler(Input.InputRegion.NotePopup, new InputRegionHandler()
            {
                HandleInput = action =>
                {
                    if (action.Close.WasPerformedThisFrame())
                    {
                        Close();
                    }
                }
            });
        }

        public void Deinit()
        {
            _onCloseNote.Clear();
            closeButton.OnClick.Clear();
        }

        public void Open(string noteContent, string noteTitle)
        {
            gameObject.SetActive(true);
            noteTitleDisplyed.text = noteTitle;
            noteContentDisplyed.text = noteContent;
        }

        /// <summary>
        /// The hide comes before the event, so listeners see the popup already inactive.
        /// </summary>
        public void Close()
        {
            gameObject.SetActive(false);
            _onCloseNote?.Invoke();
        }
    }
}
