using UnityEngine;

namespace MIVEREX.GameSettings
{
    /// <summary>
    /// One dot under a settings row, lit for the selected option.
    /// </summary>
    public class ChoiceMarker : MonoBehaviour
    {
        [SerializeField] GameObject litMarker;

        public void SetActive(bool lit)
        {
            litMarker.SetActive(lit);
        }
    }
}
