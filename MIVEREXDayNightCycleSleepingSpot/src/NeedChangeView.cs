using TMPro;
using UnityEngine;

namespace MIVEREX.DayNightCycle.SleepingSpots {
    /// <summary>
    /// Shows the signed change of one need, e.g. "+12" or "-3"; no change hides the text.
    /// </summary>
    public class NeedChangeView : MonoBehaviour {
        [SerializeField] private TMP_Text changeText;

        public void SetNeedChange(float change) {
            var rounded = Mathf.RoundToInt(change);
            changeText.gameObject.SetActive(rounded != 0);
            changeText.text = rounded > 0 ? $"+{rounded}" : rounded.ToString();
        }
    }
}
