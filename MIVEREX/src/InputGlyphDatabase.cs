/*
 * Maps an Input System binding to a sprite for showing on screen. Two serialized lists, one for
 * keyboard/mouse entries and one for gamepad entries, live on a single database asset reached
 * through Instance. A lookup compares the binding's effective path with each entry's trimmed path,
 * trying the keyboard/mouse list first, and for a gamepad entry picks the sprite for the requested
 * pad type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MIVEREX
{
    [Serializable]
    public class GamepadGlyph
    {
        [SerializeField]
        private string inputBindingPath;

        [SerializeField]
        private Sprite xboxGlyphSprite;
        
        [SerializeField]
        private Sprite playstationGlyphSprite;
        
        [SerializeField]
        private Sprite switchGlyphSprite;
        
        /// <summary>
        /// Trimmed so that stray whitespace in the serialized path does not stop the exact match in
        /// the lookup.
        /// </summary>
        public string InputBindingPath => inputBindingPath.Trim();
        
        public Sprite FindGlyphForType(GamepadType glyphType)
        {
            // Other, and any unlisted value, falls back to the Xbox sprite.
            return glyphType switch
            {
                GamepadType.Xbox => xboxGlyphSprite,
                GamepadType.PlayStation => playstationGlyphSprite,
                GamepadType.Switch => switchGlyphSprite,
                _ => xboxGlyphSprite
            };
        }
    }
    
    [CreateAssetMenu(fileName = "InputGlyphDatabase", menuName = "Modules/Input/GlyphDatabase")]
    public class InputGlyphDatabase : ScriptableSingleton<InputGlyphDatabase>
    {
        [SerializeField]
        private List<KeyboardMouseGlyph> keyboardMouseGlyphs = null;

        [SerializeField]
        private List<GamepadGlyph> gamepadGlyphs = null;

        public static Sprite FindGlyphForInputBinding(InputBinding inputBinding, GamepadType gamepadType = GamepadType.Other)
        {
            // effectivePath is the override path when one is set and the default path otherwise,
            // so a rebound control shows the glyph of its new binding.
            string bindingPath = inputBinding.effectivePath;
            // string.Equals compares ordinally and is case-sensitive. The first matching entry
            // wins, so a path present in both lists yields the keyboard/mouse sprite.
            KeyboardMouseGlyph keyboardMouseGlyph = Instance.keyboardMouseGlyphs.FirstOrDefault(glyph => glyph.InputBindingPath.Equals(bindingPath));
            if (keyboardMouseGlyph != null)
            {
                return keyboardMouseGlyph.GlyphSprite;
            }

            GamepadGlyph gamepadGlyph = Instance.gamepadGlyphs.FirstOrDefault(glyph => glyph.InputBindingPath.Equals(bindingPath));
            if (gamepadGlyph != null)
            {
                return gamepadGlyph.FindGlyphForType(gamepadType);
            }
            
            // Returned when neither list has the path, so callers must handle a missing glyph.
            return null;
        }
    }
}
