using System.Collections.Generic;

namespace MIVEREX.GameSettings
{
    /// <summary>
    /// What the settings window offers and which entry of each list is chosen; a current option
    /// must be one of its list's instances, as the rows match it by reference.
    /// </summary>
    public class SettingChoices
    {
        public List<Option> languageOptions;
        public List<Option> resolutionOptions;
        public List<Option> vsyncOptions;
        public List<Option> frameLimiterOptions;
        public List<Option> screenModeOptions;

        public Option currentLanguage;
        public Option currentResolution;
        public Option currentVsync;
        public Option currentFrameLimiter;
        public Option currentScreenMode;

        public Option masterVolume;
        public Option musicVolume;
        public Option sfxVolume;
    }
}
