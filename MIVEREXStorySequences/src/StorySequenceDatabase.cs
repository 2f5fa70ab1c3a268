/*
 * Singleton asset holding the inspector-filled list of story sequences, exposed read-only so the
 * controller can init and deinit them all.
 */
using System.Collections.Generic;
using MIVEREX.StorySequences;
using UnityEngine;
using ALVETRO;

namespace MIVEREX.StorySequences
{
    [CreateAssetMenu(menuName = "Modules/StorySequences/Database")]
    public class StorySequenceDatabase : ScriptableSingleton<StorySequenceDatabase>
    {
        public static IReadOnlyList<BaseStorySequence> AllStorySequences => Instance.allStorySequences;
        
        #region Database Settings
        
        [SerializeField] private List<BaseStorySequence> allStorySequences;
        
        #endregion
    }
}
