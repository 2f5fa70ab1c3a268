/*
 * Sets the hint text and turns its display object on, or turns that object off again.
 */
using TMPro;
using UnityEngine;

namespace MIVEREX.Hints
{
    /// <summary>
    /// The on-screen hint line.
    /// </summary>
    public class HintView : MonoBehaviour
    {
        [SerializeField] private GameObject mainGameObject;
        [SerializeField] private TMP_Text hintText;

        public void Show(string text)
        {
            hintText.text = text;
            mainGameObject.SetActive(true);
        }

        /// <summary>
        /// Hide leaves the old text in place; the next Show overwrites it.
        /// </summary>
        public void Hide()
        {
            mainGameObject.SetActive(false);
        }
    }
}
