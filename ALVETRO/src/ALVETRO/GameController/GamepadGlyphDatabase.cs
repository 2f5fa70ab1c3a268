/*
 * Looks up the sprite to show for a scan code on the active controller type. On the first lookup,
 * the database builds a static scan-code map from its serialized entries. Each entry's per-type
 * glyph then picks the XBOX, PS or Keyboard sprite.
 */
using SRDebugger.Services;
using System.Collections.Generic;
using UnityEngine;

namespace ALVETRO.GameController
{
    [CreateAssetMenu(menuName = "Modules/Input/Controller/GlyphDatabase")]
    public class GamepadGlyphDatabase : ScriptableObject
    {
        [SerializeField] private KeyGlyph[] keyGlyphs;

        /// <summary>
        /// The map is static, so the first asset instance that runs a lookup fills it for all
        /// instances. Add throws on a duplicate scan code, and a scan code with no entry makes the
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<ScanCode,KeyGlyph> glyphMap;   

        public Sprite GetSpriteForKey(ScanCode scanCode, ControllerType controllerType)
        {
            if(glyphMap == null) {
                InitGlyphMap();
            }
            var glyph = glyphMap[scanCode];
            return glyph.glyph.GetSpriteForControllerType(controllerType);
        }

        private void InitGlyphMap()
        {
            glyphMap = new Dictionary<ScanCode, KeyGlyph>(32);
            for (int i = 0; i < keyGlyphs.Length; i++)
            {
                glyphMap.Add(keyGlyphs[i].scanCode, keyGlyphs[i]);
            }
        }
    }

    [System.Serializable]
    public struct PerGamepadTypeGlyph
    {
        [SerializeField] private Sprite xboxSprite;
        [SerializeField] private Sprite psSprite;
        [SerializeField] private Sprite keyboardSprite;

        public Sprite GetSpriteForControllerType(ControllerType controllerType)
        {
            switch (controllerType)
            {
                case ControllerType.XBOX:
                    return xboxSprite;
                case ControllerType.PS:
                    return psSprite;
                case ControllerType.Keyboard:
                    return keyboardSprite;
            }
            // Any other controller type, such as None, gets no sprite.
            return null;
        }
    }
}
