/*
 * Holds the serialized options for the debug command line: whether it is on, the keys that toggle
 * it and change its font size, and the font size range and step. These are exposed read-only. The
 * asset class passes this type to BaseSettings and adds a Create menu entry under Modules/Debug.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Debug
{
    [System.Serializable]
    public class CommandLineSettings
    {
        [SerializeField] bool enabled;
        [SerializeField] float minFontSize;
        [SerializeField] float maxFontSize;
        [SerializeField] float fontSizeIncrement;
        [SerializeField] KeyCode toggleKeyCode;
        [SerializeField] KeyCode fontSizeUpKeyCode;
        [SerializeField] KeyCode fontSizeDownKeyCode;
        
        public KeyCode ToggleKeyCode => toggleKeyCode;
        public KeyCode FontSizeUpKeyCode => fontSizeUpKeyCode;
        public KeyCode FontSizeDownKeyCode => fontSizeDownKeyCode;
        public float MinFontSize => minFontSize;
        public float MaxFontSize => maxFontSize;
        public float FontSizeIncrement => fontSizeIncrement;
        /// <summary>
        /// Both conditions must hold, so the console stays off in release player builds even if the
        /// serialized flag is ticked.
        /// </summary>
        public bool Enabled => (Application.isEditor || UnityEngine.Debug.isDebugBuild) && enabled;
    }
    
    [CreateAssetMenu(menuName = "Modules/Debug/CommandLineSettings")]
    public class CommandLineBaseSettings : BaseSettings<CommandLineBaseSettings, CommandLineSettings>
    {
        
    }
}
