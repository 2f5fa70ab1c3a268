using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.EscapeMenu
{
    /// <summary>
    /// Shown by the ending sequence; input goes to it while it is open, and Close or its button
    /// hides it.
    /// </summary>
    public class EndGamePopup : MonoBehaviour
    {
        [SerializeField] Button closeButton;

        InputRegionHandler _inputHandler;

        void Awake()
        {
            closeButton.onClick.AddListener(Close);
        }

        public void Init()
        {
            _inputHandler ??= new InputRegionHandler { HandleInput = HandleInput };
            Input.RegisterRegionHandler(Input.InputRegion.EngamePopup, _inputHandler);
        }

        public void Open()
        {
            gameObject.SetActive(true);
            Input.PushRegion(Input.InputRegion.EngamePopup);
        }

        void Close()
        {
            gameObject.SetActive(false);
            Input.RemoveRegion(Input.InputRegion.EngamePopup);
        }

        void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            if (actions.Close.WasPerformedThisFrame() || actions.UIActionPrimary.WasPressedThisFrame())
                Close();
        }
    }
}
