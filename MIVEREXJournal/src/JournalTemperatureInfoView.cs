using TMPro;
using UnityEngine;

namespace MIVEREX.Journal
{
    /// <summary>
    /// One period's lowest temperature and snowstorm mark on a journal day page.
    /// </summary>
    public class JournalTemperatureInfoView : MonoBehaviour
    {
        [SerializeField] private TMP_Text temperatureText;
        [SerializeField] private GameObject snowstormIcon;

        public void SetData(bool isSnowstorm, float temperature, string unknownText, bool forceDataHiding)
        {
            temperatureText.text = forceDataHiding ? unknownText : $"{Mathf.RoundToInt(temperature)}°C";
            snowstormIcon.SetActive(!forceDataHiding && isSnowstorm);
        }
    }
}
