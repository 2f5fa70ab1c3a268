/*
 * Shows a level's icon on a button and loads that level when clicked; Init must run first so the
 * click has level data to pass to LevelController.
 */
using UnityEngine;
using UnityEngine.UI;
using MIVEREX;
using MIVEREX.SceneManagement;

namespace MIVEREX.VantagePoint
{
    public class LevelButtonView : MonoBehaviour
    {
        [SerializeField] private Image icon = null;

        private LevelConfig.LevelData levelData;

        public void Init(LevelConfig.LevelData levelData) 
        {
            this.levelData = levelData;

            this.icon.sprite = levelData.LevelIcon;
        }

        public void OnButtonClicked()
        {
            LevelController.LoadLevel(levelData);
        }
    }
}
