/*
 * Shared input types. ScanCode gives each button its own bit in a uint, so one mask can hold every
 * button pressed in a frame. KeyGlyph pairs a scan code with a glyph, and InputActionResult
 * carries a scan code, a boolean and a position.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ALVETRO.GameController
{
    public enum ControllerType
    {
        None,
        XBOX,
        PS,
        Keyboard
    }
    
    /// <summary>
    /// Bits combine, so South|East is 1|8 = 9; aliases reuse existing bits and add no new ones.
    /// </summary>
    [Flags]
    public enum ScanCode : uint
    {
        None       = 0,
        South      = 1 << 0,
        North      = 1 << 1,
        West       = 1 << 2,
        East       = 1 << 3,
        Left       = 1 << 4,
        Right      = 1 << 5,
        Up         = 1 << 6,
        Down       = 1 << 7, 
        RB         = 1 << 8,
        RT         = 1 << 9,
        LB         = 1 << 10,
        LT         = 1 << 11,
        Menu       = 1 << 12,
        Options    = 1 << 13,
        L3         = 1 << 14,
        R3         = 1 << 15,
        LMB        = 1 << 16,
        KeyR       = 1 << 17,
        KeyShift   = 1 << 18,
        One        = 1 << 19,
        Two        = 1 << 20,
        Dpad       = 1 << 21,
        // Names KeyboardInputProvider uses, as aliases by joystick button (0 South, 1 East, 2 West, 3 North).
        A = South, Back = East, X = West, B = North, LeftBumper = LB, RightBumper = RB,
        LS_Click = L3, RS_Click = R3, Select = Options, Start = Menu, LeftTrigger = LT, RightTrigger = RT,
        /// <summary>
        /// Sets all 32 bits, matching any mask.
        /// </summary>
        EVERYTHING = 0xFFFFFFFF
    }
    
    [Serializable]
    public struct KeyGlyph
    {
        public ScanCode scanCode;
        public PerGamepadTypeGlyph glyph;
    }

    public enum Region
    {
        None,
    }

    public struct InputActionResult
    {
        public ScanCode scanCode;
        public bool result;
        public Vector2 selectionPosition;
    }
}
