/*
 * Tints a renderer's emission by the player's distance from a source transform. The color blends
 * from nearColor at the source to farColor at distanceFactor and beyond, and is set to black when
 * there is no player transform.
 */
using MIVEREX.Player;
using UnityEngine;

namespace MIVEREX.SceneSequence.GameEndings
{
    public class ReflectionIntensityController : MonoBehaviour
    {
        [SerializeField] private MeshRenderer targetRenderer;
        [SerializeField] private Transform sourceTransform;
        [SerializeField] private float distanceFactor = 5f;
        [SerializeField, ColorUsage(false, true)] private Color farColor;
        [SerializeField, ColorUsage(false, true)] private Color nearColor;
        
        private static readonly int _emissionColorHash = Shader.PropertyToID("_EmissionColor");

        private void Update()
        {
            if (PlayerController.PlayerTransform)
            {
                // With distanceFactor 5, a distance of 2.5 units gives 0.5, halfway between the
                // colors. A distance of 8 units clamps to 1, which gives pure farColor.
                float distance = Mathf.Clamp01(Vector3.Distance(PlayerController.PlayerTransform.position, sourceTransform.transform.position) / distanceFactor);
                targetRenderer.material.SetColor(_emissionColorHash, Color.Lerp(nearColor, farColor, distance));
            }
            else
            {
                targetRenderer.material.SetColor(_emissionColorHash, Color.black);
            }
        }
    }
}
