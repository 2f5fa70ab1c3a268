/*
 * Tracks which story sequences have finished and keeps that list through the save system. Preinit
 * registers a save module. Init restores the list from save data and starts every database
 * sequence not yet completed, giving each one OnSequenceCompleted as its callback. Deinit stops
 * all sequences and clears the list.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using MIVEREX.SaveLoading;
using UnityEngine;

namespace MIVEREX.StorySequences
{
    using Debug = UnityEngine.Debug;
    public static class StorySequenceController
    {
        private static List<string> _completedSequences = new (4);
        
        private static StorySequenceSaveData _saveData = new ();
        
        #region Controller Lifecycle

        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(typeof(StorySequenceController),
                new SaveLoadingModule
                {
                    PerformSave = delegate ()
                    {
                        // The same save object is reused on every save, so it is cleared before
                        // copying; otherwise entries from earlier saves would pile up.
                        _saveData.CompletedSequences.Clear();
                        _saveData.CompletedSequences.AddRange(_completedSequences);
                        return _saveData;
                    },
                    SaveDataType = typeof(StorySequenceSaveData)
                });
        }
        
        public static void Init(ISaveData saveDataHandle = null)
        {
            _completedSequences.Clear();
            // A null or differently typed handle leaves the list empty, so every sequence starts.
            if (saveDataHandle is StorySequenceSaveData saveData)
            {
                _completedSequences.AddRange(saveData.CompletedSequences);
            }
            
            foreach (var sequence in StorySequenceDatabase.AllStorySequences)
            {
                if (!_completedSequences.Contains(sequence.ID))
                {
                    sequence.Init(OnSequenceCompleted);
                }
            }
        }
        
        public static void Deinit()
        {
            foreach (var sequence in StorySequenceDatabase.AllStorySequences)
            {
                sequence.Deinit();
            }
            _completedSequences.Clear();
        }
        
        #endregion
        
        #region Callbacks
        
        private static void OnSequenceCompleted(string id)
        {
            // Duplicates are logged and dropped, so each ID is listed and saved once.
            if (_completedSequences.Contains(id))
            {
                Debug.LogError("Adding duplicate sequence ID to the list of completed " + id);
                return;
            }
            _completedSequences.Add(id);
        }
        
        #endregion
    }
}
