/*
 * Singleton popup that offers the two levels following the current one, one on each side. Init
 * wires the input handler, fills the left button from NextLevelAId and the right button from
 * NextLevelBId, and starts the popup hidden. Showing the popup pushes its input region and hiding
 * it removes that region, so visibility and the region stay paired.
 */
using ALVETRO;
using MIVEREX.SceneManagement;
using UnityEngine;

namespace MIVEREX.VantagePoint
{
    public class VantagePointPopup : MonoSingleton<VantagePointPopup>
    {
        public static bool IsVisible
        {
            get { return instance.gameObject.activeSelf; }
        }

        [SerializeField] private LevelButtonView levelAButton = null;
        [SerializeField] private LevelButtonView levelBButton = null;

        public static void Init(LevelConfig.LevelData currentLevelData)
        {
            Input.RegisterRegionHandler(Input.InputRegion.VantagePointPopup, new InputRegionHandler 
                                                                { HandleInput = HandleInput });

            instance.levelAButton.Init(LevelController.GetLevelDataByIndex(currentLevelData.NextLevelAId));
            instance.levelBButton.Init(LevelController.GetLevelDataByIndex(currentLevelData.NextLevelBId));

            ToggleVisibility(false);
        }

        private static void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            // Checked first, so Close wins when it fires in the same frame as a selection; at most
            // one action runs per frame.
            if (actions.Close.WasPerformedThisFrame())
            {
                ToggleVisibility(false);
                return;
            }

            // Right maps to the level B button and left to level A, matching the order used in
            // Init.
            if (actions.SelectRight.WasPressedThisFrame())
            {
                instance.levelBButton.OnButtonClicked();
                ToggleVisibility(false);
                return;
            }

            if (actions.SelectLeft.WasPressedThisFrame())
            {
                instance.levelAButton.OnButtonClicked();
                ToggleVisibility(false);
            }
        }
       
        public static void ToggleVisibility(bool visible)
        {
            instance.gameObject.SetActive(visible);

            if (visible)
            {
                Input.PushRegion(Input.InputRegion.VantagePointPopup);
            } 
            else
            {
                Input.RemoveRegion(Input.InputRegion.VantagePointPopup);
            }
        }
    }
}
