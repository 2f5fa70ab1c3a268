/*
 * After one frame, finds the nearest CanvasScaler up the hierarchy and scales the target once, but
 * only when that scaler is on a root object and the screen aspect differs from the reference. The
 * scale follows the limiting screen side and cancels the canvas's own scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ALVETRO
{
    public class PopupScaler : MonoBehaviour
    {
        [SerializeField]
        private Vector2 referenceResolution = default;
        [SerializeField]
        private RectTransform targetRectTransform = null;

        private IEnumerator Start()
        {
            yield return null;

            CanvasScaler canvasScaler = null;
            Transform parent = transform;
            do
            {
                canvasScaler = parent.GetComponent<CanvasScaler>();
                parent = parent.parent;
            } while (canvasScaler == null && parent != null);

            if(canvasScaler == null)
            {
                yield break;
            }
            // The loop has already moved parent past the scaler, so a non-null parent means the
            // scaler is on a nested object.
            if (parent != null)
            {
                yield break;
            }


            float screenAspectRatio = (float)Screen.width / (float)Screen.height;
            float referenceAspectRatio = referenceResolution.x / referenceResolution.y;
            if (Mathf.Approximately(screenAspectRatio, referenceAspectRatio))
            {
                yield break;
            }
            float scale = 1;
            if (screenAspectRatio > referenceAspectRatio)
            {
                // Wider -- we use the height scaling factor
                scale = Screen.height / referenceResolution.y;
            }
            else
            {
                // Higher -- we use the width scaling factor
                scale = Screen.width / referenceResolution.x;
            }
            // Example: reference 1920x1080 on a 1440x1080 screen is taller, so scale is 1440/1920
            // = 0.75, and a canvas local scale of 0.75 brings it to 1.
            scale /= canvasScaler.transform.localScale.x;
            targetRectTransform.localScale = Vector3.one * scale;
        }
    }
}
