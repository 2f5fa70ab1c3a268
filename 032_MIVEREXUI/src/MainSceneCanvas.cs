using UnityEngine;

#nullable enable

namespace MIVEREX.UI {
    /// <summary>
    /// Screen panel that UIController can show or hide by tag.
    /// </summary>
    public class MainSceneCanvas : MonoBehaviour {
        [SerializeField] Canvas? canvas;
        [SerializeField] CanvasGroup? canvasGroup;
        [SerializeField] string[]? tags;
        
        public CanvasGroup CanvasGroup => canvasGroup;
        
        /// <summary>
        /// Matches exactly, case-sensitive; with no tags set it matches nothing.
        /// </summary>
        public bool HasTag(string tag) {
            if(tags == null || tags.Length == 0) return false;

            foreach (string t in tags) {
                if(string.Equals(t, tag)) return true;
            }

            return false;
        }
    }
}
