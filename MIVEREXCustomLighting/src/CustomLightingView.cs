using UnityEngine;

namespace MIVEREX.CustomLighting
{
    /// <summary>
    /// The scene's lights that change between outdoors and interiors: the sun, the interior light
    /// and the ambient colour.
    /// </summary>
    public class CustomLightingView : MonoBehaviour
    {
        [SerializeField] private Light globalLight;
        [SerializeField] private Light interiorLight;
        [SerializeField] private Color defaultAmbientLightColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        public Color AmbientLightColor { get; private set; }

        private void Awake()
        {
            AmbientLightColor = defaultAmbientLightColor;
        }

        public void SetGlobalLightOn(bool on) => globalLight.enabled = on;

        public void SetInteriorLightOn(bool on) => interiorLight.enabled = on;

        public void SetAmbientLight(bool on, Color overrideColor)
        {
            AmbientLightColor = on ? defaultAmbientLightColor : overrideColor;
        }
    }
}
