using TMPro;
using UnityEngine;

namespace MIVEREX.SurvivedStreak
{
    /// <summary>
    /// HUD counter of the days survived in a row.
    /// </summary>
    public class SurvivedStreakView : MonoBehaviour
    {
        [SerializeField] private TMP_Text daysText;

        public void SetDays(int days) => daysText.SetText($"{days}");
    }
}
