using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MIVEREX.Journal
{
    /// <summary>
    /// One period's row of enemy names on a journal day page.
    /// </summary>
    public class JournalEnemyInfoView : MonoBehaviour
    {
        [SerializeField] private TMP_Text enemiesText;

        public void DisplayData(List<string> enemies, string fallbackText, bool forceDataHiding)
        {
            enemiesText.text = forceDataHiding || enemies == null || enemies.Count == 0
                ? fallbackText
                : string.Join(", ", enemies);
        }
    }
}
