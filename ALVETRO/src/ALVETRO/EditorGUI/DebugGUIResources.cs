/*
 * Holds debug GUI textures and styles on a singleton asset created from the asset menu. Each style
 * is built on first access through Instance and cached in a private field, so later reads return
 * the same GUIStyle object. Textures come from serialized fields set on the asset.
 */
using UnityEngine;

namespace ALVETRO.EditorGUI
{
    [CreateAssetMenu(menuName = "ALVETRO/Debug/GUI/Resources")]
    public class DebugGUIResources : ScriptableSingleton<DebugGUIResources>
    {
        [SerializeField] private Texture2D defaultButtonGreen;
        [SerializeField] private Texture2D greyButton;
        
        /// <summary>
        /// Style caches, left unserialized, so they start null and are rebuilt lazily.
        /// </summary>
        private GUIStyle blackText32;
        private GUIStyle greenText32;
        private GUIStyle whiteTextDarkBackground40;

        public static GUIStyle BlackText32
            => Instance.blackText32 ?? (Instance.blackText32 = new GUIStyle
            {
                fontSize = 32,
                normal =
                {
                    textColor = Color.black
                }
            });

        public static GUIStyle GreenText32
            => Instance.greenText32 ?? (Instance.greenText32 = new GUIStyle
            {
                fontSize = 32,
                normal =
                {
                    textColor = Color.green
                }
            });
        
        /// <summary>
        /// The grey texture is captured when this style is first built; replacing greyButton
        /// afterwards does not change the cached style.
        /// </summary>
        public static GUIStyle WhiteTextDarkBackground40
            => Instance.whiteTextDarkBackground40 ?? (Instance.whiteTextDarkBackground40 = new GUIStyle
            {
                fontSize = 40,
                normal =
                {
                    textColor = Color.white,
                    background = Instance.greyButton
                }
            }); 

        public static Texture2D DefaultButtonGreen => Instance.defaultButtonGreen;
    }
}
