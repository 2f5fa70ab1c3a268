using System;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.MainMenu
{
    /// <summary>
    /// Holds a new game until the player presses play, with the button or the primary UI action.
    /// </summary>
    public class StartGamePopup : MonoBehaviour
    {
        [SerializeField] Button playButton;

        InputRegionHandler _inputHandler;
        Action _onPlay;

        void Awake()
        {
            playButton.onClick.AddListener(Play);
        }

        /// <summary>
        /// Shows the popup; onPlay runs once, when play is pressed.
        /// </summary>
        public void ShowPlayButton(Action onPlay)
        {
            _onPlay = onPlay;
            _inputHandler ??= new InputRegionHandler { HandleInput = HandleInput };
            Input.RegisterRegionHandler(Input.InputRegion.StartGamePopup, _inputHandler);
            gameObject.SetActive(true);
            Input.PushRegion(Input.InputRegion.StartGamePopup);
        }

        void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            if (actions.UIActionPrimary.WasPressedThisFrame())
                Play();
        }

        void Play()
        {
            if (_onPlay == null)
                return;

            var onPlay = _onPlay;
            _onPlay = null;
            Input.RemoveRegion(Input.InputRegion.StartGamePopup);
            gameObject.SetActive(false);
            onPlay();
        }
    }
}
