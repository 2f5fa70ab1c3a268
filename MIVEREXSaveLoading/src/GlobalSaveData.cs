using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MIVEREX.SaveLoading
{
    /// <summary>
    /// Profile flags kept outside the save (for example CREDITS_SEEN), so starting a new game does
    /// not reset them. Stored in their own file in Application.persistentDataPath.
    /// </summary>
    public static class GlobalSaveData
    {
        private const string FILE_NAME = "GlobalSaveData.json";

        [Serializable]
        private class BoolEntry
        {
            public string key;
            public bool value;
        }

        [Serializable]
        private class GlobalSaveFile
        {
            public List<BoolEntry> bools = new List<BoolEntry>();
        }

        private static GlobalSaveFile _data = new GlobalSaveFile();

        private static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

        public static void Init()
        {
            _data = File.Exists(FilePath)
                ? JsonUtility.FromJson<GlobalSaveFile>(File.ReadAllText(FilePath)) ?? new GlobalSaveFile()
                : new GlobalSaveFile();
        }

        /// <summary>
        /// Written to disk at once.
        /// </summary>
        public static void SetBool(string key, bool value)
        {
            BoolEntry entry = _data.bools.Find(e => e.key == key);
            if (entry == null)
            {
                entry = new BoolEntry { key = key };
                _data.bools.Add(entry);
            }

            entry.value = value;

            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonUtility.ToJson(_data));
        }
    }
}
