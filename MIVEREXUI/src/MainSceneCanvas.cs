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

        void Awake() {
            // Without a set group, the one on this object is used, as the copy in
            // MainSceneCanvas.2.cs (left out of the build) did.
            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
        }
        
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
