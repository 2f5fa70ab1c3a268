/*
 * Serializable save payload holding the IDs of completed story sequences.
 */
using System;
using System.Collections.Generic;
using MIVEREX.SaveLoading;

namespace MIVEREX.StorySequences
{
    [Serializable]
    public class StorySequenceSaveData : ISaveData
    {
        public List<string> CompletedSequences = new(4);
    }
}
