/*
 * Shows a combat-controls popup with keyboard or gamepad hints and pauses the game while it is
 * open. Open activates it, pushes its input region, pauses game time and attaches a one-time Close
 * listener to the continue button. Close reverses the first three steps. Awake registers the input
 * handler and builds the navigation graph, then calls Close so the popup starts hidden.
 */
using ALVETRO;
using MIVEREX.Time;
using UnityEngine;

using static MIVEREX.Input;
using static ControlSchemeMain;

namespace MIVEREX.CombatTutorial
{
	public class CombatTutorialPopup : MonoBehaviour
	{
		[SerializeField] private GameObject mainGameObject;
		[SerializeField] private AlvetroButton continueButton;
		[SerializeField] private GameObject keyboardControls;
		[SerializeField] private GameObject gamepadControls;
		[SerializeField] private NavigationGraphGenerator navigationGraphGenerator;
		private NavigationGraph _navigationGraph;

		void Awake()
		{
			RegisterRegionHandler(InputRegion.CombatTutorial, new InputRegionHandler {HandleInput = HandleInput});
			if (_navigationGraph == null) {
				_navigationGraph = navigationGraphGenerator.GenerateGraph(SelectMainButton);
			}
			OnInputStateChanged.AddListener(OnInputDeviceChanged);
			Close();
		}
		void OnDestroy()
		{
			OnInputStateChanged.RemoveListener(OnInputDeviceChanged);
		}

		public void Open()
		{
			mainGameObject.SetActive(true);
			Refresh();
			PushRegion(InputRegion.CombatTutorial);
			GameTimeController.PauseGame();
			continueButton.OnClick.AddOneTimeVoidListener(Close);
		}

		public void Close()
		{
			mainGameObject.SetActive(false);
			RemoveRegion(InputRegion.CombatTutorial);
			GameTimeController.ResumeGame();
		}

		void HandleInput(DefaultActions actions) {
			// Closes on the close action, or when the primary UI action is released rather than
			// pressed.
			if (actions.Close.WasPerformedThisFrame() || actions.UIActionPrimary.WasReleasedThisFrame()) {
				Close();
			}
		}

		void SelectMainButton(int nodeIndex) {
			continueButton.OnMouseOver();
		}

		void OnInputDeviceChanged(InputStateChangedData data) {
			Refresh();
		}

		/// <summary>
		/// In gamepad mode the default node is selected so the continue button is highlighted. Any
		/// other input state shows the keyboard hints.
		/// </summary>
		void Refresh() {
			var isGamepad = CurrentInputState == InputState.Gamepad;
			if (isGamepad) {
				_navigationGraph.SelectDefaultNode();
			}
			gamepadControls.SetActive(isGamepad);
			keyboardControls.SetActive(!isGamepad);
		}
	}
}
