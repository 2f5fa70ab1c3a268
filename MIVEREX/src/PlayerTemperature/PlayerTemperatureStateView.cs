using TMPro;
using UnityEngine;

namespace MIVEREX.PlayerTemperature
{
    /// <summary>
    /// Shows the temperature the player feels: clothes warmth plus world temperature.
    /// </summary>
    public class PlayerTemperatureStateView : MonoBehaviour
    {
        [SerializeField] private TMP_Text temperatureText;

        public void SetTempValue(float value)
        {
            temperatureText.text = $"{Mathf.RoundToInt(value)}°";
        }
    }
}
