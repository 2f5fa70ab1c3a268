/*
 * Shows a temperature rounded to whole degrees, so -3.6 reads "-4°".
 */
using TMPro;
using UnityEngine;

namespace MIVEREX.Temperature
{
    public class WorldTemperatureStateView : MonoBehaviour
    {
        [SerializeField] private TMP_Text temperatureText;

        public void SetTempValue(float temperature)
        {
            temperatureText.text = $"{Mathf.RoundToInt(temperature)}°";
        }
    }
}
