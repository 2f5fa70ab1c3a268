namespace ALVETRO.FloatingText
{
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// On-screen text whose scale follows the screen size relative to 1920x1080.
    /// </summary>
    public class FloatingText : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text textMeshPro;
        private RectTransform textRectTransform;

        // Reference screen dimensions (Full HD)
        private const float REFERENCE_SCREEN_WIDTH = 1920f;
        private const float REFERENCE_SCREEN_HEIGHT = 1080f;

        // Scaling factors calculated from the reference dimensions and actual screen dimensions
        private static float xScaleMultiplier;
        private static float yScaleMultiplier;

        private void Awake()
        {
            textRectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            // Calculate the scaling multipliers based on the difference between the current screen and the reference screen
            xScaleMultiplier = Screen.width / REFERENCE_SCREEN_WIDTH;
            yScaleMultiplier = Screen.height / REFERENCE_SCREEN_HEIGHT;

            // Adjust the scale of the RectTransform by averaging the X and Y scaling factors to keep the text's aspect ratio consistent
            Vector3 newScale = textRectTransform.localScale * ((xScaleMultiplier + yScaleMultiplier) / 2);
            textRectTransform.localScale = newScale;
        }

        public void SetText(string text)
        {
            textMeshPro.SetText(text);
        }

        public void SetTextSize(float textSize)
        {
            textMeshPro.fontSize = textSize;
        }

        /// <summary>
        /// Raycast blocking is turned off on every call so the text never intercepts clicks.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            canvasGroup.alpha = alpha;
            canvasGroup.blocksRaycasts = false;
        }

        public float GetWidth()
        {
            return textRectTransform.sizeDelta.x;
        }
    }
}
