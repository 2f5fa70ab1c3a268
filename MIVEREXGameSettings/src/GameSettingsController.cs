/*
 * Keeps two copies of the settings. _applied is live, applied to the engine and written to a JSON
 * file. _pending is the copy edited while the window is open and is null at other times. Init
 * loads and applies the settings; OpenSettingsWindow copies _applied into _pending and hands the
 * popup the option lists and callbacks. Each selection writes into _pending and sets the apply
 * button's dirty state by comparing JSON, and ApplyPending promotes _pending, applies it and saves
 * it. Init must run before the window opens, because opening copies _applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALVETRO;
using MIVEREX.Localization;
using MIVEREX.Sound;
using UnityEngine;

namespace MIVEREX.GameSettings
{
    /// <summary>
    /// Owns the player's settings: reads the kept ones and applies them at boot, and drives the
    /// settings window, where choices stay pending until applied, then are applied and kept.
    /// </summary>
    public static class GameSettingsController
    {
        /// <summary>
        /// The kept choices; a frame limit of -1 means no limit.
        /// </summary>
        [Serializable]
        class GameSettingsData
        {
            public string language;
            public int resolutionWidth;
            public int resolutionHeight;
            /// <summary>
            /// These initializers are the defaults for fields missing from the file, because Load
            /// overwrites only the fields present in the JSON.
            /// </summary>
            public bool vsync = true;
            public int frameLimit = -1;
            public FullScreenMode screenMode = FullScreenMode.FullScreenWindow;
            public float masterVolume = 1f;
            public float musicVolume = 1f;
            public float sfxVolume = 1f;

            /// <summary>
            /// Every field is a value type or a string, so the shallow copy shares nothing mutable
            /// between _applied and _pending.
            /// </summary>
            public GameSettingsData Copy() => (GameSettingsData)MemberwiseClone();
        }

        const string FILE_NAME = "GameSettings.json";
        /// <summary>
        /// Written to the mixer instead of a logarithm when the volume is at or below 0.0001.
        /// </summary>
        const float MUTED_DECIBELS = -80f;

        /// <summary>
        /// This order is the display order; -1 is the unlimited option, listed last.
        /// </summary>
        static readonly int[] FrameLimits = { 30, 60, 120, 144, -1 };
        static readonly (FullScreenMode mode, string key)[] ScreenModes =
        {
            (FullScreenMode.ExclusiveFullScreen, "SETTINGS_SCREEN_MODE_FULLSCREEN"),
            (FullScreenMode.FullScreenWindow, "SETTINGS_SCREEN_MODE_BORDERLESS"),
            (FullScreenMode.Windowed, "SETTINGS_SCREEN_MODE_WINDOWED"),
        };

        static GameSettingsData _applied;
        static GameSettingsData _pending;
        static GameSettingsPopup _popup;

        static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

        /// <summary>
        /// Runs once at boot: the kept settings, or the defaults on a first run, are applied.
        /// </summary>
        public static void Init()
        {
            _applied = Load();
            Apply(_applied);
        }

        /// <summary>
        /// Opens the settings window on the applied settings; onClosed runs when it closes. False
        /// when there is no window to open or it is already open. The window is looked up on use,
        /// as it comes and goes with the scenes.
        /// </summary>
        public static bool OpenSettingsWindow(Action onClosed = null)
        {
            // The reference is cached once found. Unity's null comparison treats a destroyed popup
            // as null, so a reference left from an unloaded scene triggers a new lookup.
            if (_popup == null)
                _popup = UnityEngine.Object.FindAnyObjectByType<GameSettingsPopup>(FindObjectsInactive.Include);
            if (_popup == null || _popup.IsOpen)
                return false;

            // Edits go into a copy so that _applied stays untouched until Apply is pressed.
            _pending = _applied.Copy();
            _popup.Show(CreateChoices(_applied), OnOptionSelected, ApplyPending, () =>
            {
                // Closing discards unapplied choices; a null _pending also turns a late
                // ApplyPending into a no-op.
                _pending = null;
                onClosed?.Invoke();
            });
            _popup.MarkApplyButtonDirty(false);
            return true;
        }

        static void OnOptionSelected(Option option)
        {
            switch (option.Group)
            {
                case OptionGroup.Language:
                    // Each cast assumes the payload type that CreateChoices gave the group; a
                    // mismatched payload would throw InvalidCastException.
                    _pending.language = (string)option.Payload;
                    break;
                case OptionGroup.Resolution:
                    (_pending.resolutionWidth, _pending.resolutionHeight) = ((int, int))option.Payload;
                    break;
                case OptionGroup.VSync:
                    _pending.vsync = (bool)option.Payload;
                    break;
                case OptionGroup.FrameLimiter:
                    _pending.frameLimit = (int)option.Payload;
                    break;
                case OptionGroup.ScreenMode:
                    _pending.screenMode = (FullScreenMode)option.Payload;
                    break;
                case OptionGroup.MasterVolume:
                    _pending.masterVolume = (float)option.Payload;
                    break;
                case OptionGroup.MusicVolume:
                    _pending.musicVolume = (float)option.Payload;
                    break;
                case OptionGroup.SFXVolume:
                    _pending.sfxVolume = (float)option.Payload;
                    break;
            }

            // The dirty check compares serialized snapshots. Picking 60 fps and then going back to
            // the saved limit clears the dirty state again.
            _popup.MarkApplyButtonDirty(JsonUtility.ToJson(_pending) != JsonUtility.ToJson(_applied));
        }

        static void ApplyPending()
        {
            if (_pending == null)
                return;

            // Copied again so that further edits in the still-open window do not change the
            // applied settings.
            _applied = _pending.Copy();
            Apply(_applied);
            Save(_applied);
            _popup.MarkApplyButtonDirty(false);
        }

        static void Apply(GameSettingsData data)
        {
            LocalizationController.SetLanguage(data.language);
            Screen.SetResolution(data.resolutionWidth, data.resolutionHeight, data.screenMode);
            // vSyncCount 1 syncs to every vertical blank and 0 turns it off. Unity's desktop
            // players ignore targetFrameRate while vSync is on. A targetFrameRate of -1 means the
            // platform default.
            QualitySettings.vSyncCount = data.vsync ? 1 : 0;
            Application.targetFrameRate = data.frameLimit;

            var mixer = BaseSettings<GameSettingsBaseSettings, GameSettingsSettings>.Settings.AudioMixer;
            SetVolume(mixer, SoundGroup.Master, data.masterVolume);
            SetVolume(mixer, SoundGroup.Music, data.musicVolume);
            SetVolume(mixer, SoundGroup.SFX, data.sfxVolume);
        }

        /// <summary>
        /// The mixer works in decibels: full volume is 0 dB, half about -6 dB, silence -80 dB.
        /// </summary>
        static void SetVolume(UnityEngine.Audio.AudioMixer mixer, SoundGroup group, float volume)
        {
            // 20·log10 maps 1 to 0 dB and 0.1 to -20 dB. At 0.0001 the formula already gives -80
            // dB, so the cutoff matches the mute value and avoids log10(0).
            float decibels = volume > 0.0001f ? Mathf.Log10(volume) * 20f : MUTED_DECIBELS;
            // Exposed parameter names are built from the enum name, for example MusicVolume. The
            // bool returned by SetFloat is ignored.
            mixer.SetFloat($"{group}Volume", decibels);
        }

        static GameSettingsData Load()
        {
            // On a first run with no file, the current language and screen size are the values
            // that get kept.
            var data = new GameSettingsData
            {
                language = LocalizationController.CurrentLanguage,
                resolutionWidth = Screen.width,
                resolutionHeight = Screen.height,
            };

            if (File.Exists(FilePath))
                JsonUtility.FromJsonOverwrite(File.ReadAllText(FilePath), data);
            return data;
        }

        static void Save(GameSettingsData data)
        {
            // Overwrites the whole file with the applied settings.
            File.WriteAllText(FilePath, JsonUtility.ToJson(data));
        }

        static SettingChoices CreateChoices(GameSettingsData data)
        {
            var choices = new SettingChoices
            {
                languageOptions = LocalizationController.AvailableLanguages
                    .Select(language => new Option { Group = OptionGroup.Language, DisplayValue = language, Payload = language })
                    .ToList(),
                resolutionOptions = Screen.resolutions
                    .Select(r => (r.width, r.height))
                    .Append((data.resolutionWidth, data.resolutionHeight))
                    .Distinct()
                    .OrderBy(r => r.Item1 * r.Item2)
                    .Select(r => new Option { Group = OptionGroup.Resolution, DisplayValue = $"{r.Item1} x {r.Item2}", Payload = r })
                    .ToList(),
                vsyncOptions = new List<Option>
                {
                    new Option { Group = OptionGroup.VSync, DisplayNameKey = "SETTINGS_OFF", Payload = false },
                    new Option { Group = OptionGroup.VSync, DisplayNameKey = "SETTINGS_ON", Payload = true },
                },
                frameLimiterOptions = FrameLimits
                    .Select(limit => new Option
                    {
                        Group = OptionGroup.FrameLimiter,
                        DisplayValue = limit > 0 ? limit.ToString() : null,
                        DisplayNameKey = "SETTINGS_FRAME_LIMIT_UNLIMITED",
                        Payload = limit
                    })
                    .ToList(),
                screenModeOptions = ScreenModes
                    .Select(entry => new Option { Group = OptionGroup.ScreenMode, DisplayNameKey = entry.key, Payload = entry.mode })
                    .ToList(),
                masterVolume = new Option { Group = OptionGroup.MasterVolume, Payload = data.masterVolume },
                musicVolume = new Option { Group = OptionGroup.MusicVolume, Payload = data.musicVolume },
                sfxVolume = new Option { Group = OptionGroup.SFXVolume, Payload = data.sfxVolume },
            };

            // FirstOrDefault yields null when the saved value is not offered, such as a frame
            // limit of 75 or a maximized-window mode. Resolution can use First because its value
            // was appended above, and vsync always has both bools.
            choices.currentLanguage = choices.languageOptions.FirstOrDefault(o => (string)o.Payload == data.language);
            choices.currentResolution = choices.resolutionOptions.First(o => ((int, int))o.Payload == (data.resolutionWidth, data.resolutionHeight));
            choices.currentVsync = choices.vsyncOptions.First(o => (bool)o.Payload == data.vsync);
            choices.currentFrameLimiter = choices.frameLimiterOptions.FirstOrDefault(o => (int)o.Payload == data.frameLimit);
            choices.currentScreenMode = choices.screenModeOptions.FirstOrDefault(o => (FullScreenMode)o.Payload == data.screenMode);
            return choices;
        }
    }
}
