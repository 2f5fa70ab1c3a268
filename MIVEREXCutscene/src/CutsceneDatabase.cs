/*
 * Maps each cutscene type to a video clip through a serialized list on a singleton asset, which
 * CutsceneController queries by type when playing.
 */
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using UnityEngine;
using UnityEngine.Video;

namespace MIVEREX.Cutscene
{
    public enum CutsceneType
    {
        Intro,
        Trailer,
        WakingUp
    }

    [CreateAssetMenu(fileName = "CutsceneDatabase", menuName = "Modules/Cutscene/Database")]
    public class CutsceneDatabase : ScriptableSingleton<CutsceneDatabase>
    {
        [System.Serializable]
        private class ClipForType
        {
            public CutsceneType Type;
            public VideoClip Clip;
        }

        #region Serialized Variables

        [SerializeField]
        private List<ClipForType> clipForType;

        #endregion Serialized Variables

        public static VideoClip FindClipForType(CutsceneType cutsceneType)
        {
            // Returns the first matching entry's clip, so later duplicates are ignored; with no
            // match FirstOrDefault yields null and so does the result.
            return Instance.clipForType.FirstOrDefault(entry => entry.Type == cutsceneType)?.Clip;
        }
    }
}
