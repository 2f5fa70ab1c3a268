using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.DayNightCycle
{
    /// <summary>
    /// HUD clock: the time as text, a dial turned by the fraction of the day, and the span a sleep
    /// would skip.
    /// </summary>
    public class DayNightCycleView : MonoBehaviour
    {
        [SerializeField] private TMP_Text timeText;
        [SerializeField] private RectTransform dial;
        [SerializeField] private Image sleepIndicator;

        public void SetTime(int hour, int minute, float fractionOfDay)
        {
            timeText.text = $"{hour:00}:{minute:00}";
            dial.localRotation = Quaternion.Euler(0f, 0f, -360f * fractionOfDay);
        }

        public void ShowSleepIndicator(float startFractionOfDay, float lengthFractionOfDay)
        {
            sleepIndicator.gameObject.SetActive(true);
            sleepIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, -360f * startFractionOfDay);
            sleepIndicator.fillAmount = lengthFractionOfDay;
        }

        public void HideSleepIndicator()
        {
            sleepIndicator.gameObject.SetActive(false);
        }
    }
}
