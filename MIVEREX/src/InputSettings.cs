/*
 * Serialized input settings, a menu-creatable asset type built on BaseSettings around them, and a
 * keyboard/mouse binding path paired with its glyph sprite.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX {
    [CreateAssetMenu(menuName = "Modules/Input/Settings")]
    public class InputBaseSettings : BaseSettings<InputBaseSettings, InputSettings> { }
    
    [System.Serializable]
    public class InputSettings {
        /// <summary>
        /// Read by Input.SetVirtualCursorVisible; when false the virtual cursor stays hidden even
        /// on gamepad.
        /// </summary>
        public bool UseVirtualCursor => useVirtualCursor;
        
        [SerializeField] private bool        useVirtualCursor        = false;
    }

    [System.Serializable]
    public class KeyboardMouseGlyph {
        /// <summary>
        /// Trimmed on each read, so spaces around the stored path are ignored.
        /// </summary>
        public string InputBindingPath => inputBindingPath.Trim();
        public Sprite GlyphSprite => glyphSprite;
                
        [SerializeField] private string inputBindingPath;
        [SerializeField] private Sprite glyphSprite;
    }
}
