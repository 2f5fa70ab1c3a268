using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MIVEREX.SaveLoading
{
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// Keeps one save in Application.persistentDataPath: a ModuleSerializedData record per module,
    /// named after the controller type the module was registered with, holding the JSON of the
    /// module's save data.
    /// </summary>
    public static class SaveLoadingController
    {
        private const string SAVE_FILE_NAME = "SaveData.json";

        [Serializable]
        private class SaveFile
        {
            public List<ModuleSerializedData> modules = new List<ModuleSerializedData>();
        }

        private static readonly Dictionary<Type, SaveLoadingModule> _modules = new Dictionary<Type, SaveLoadingModule>();
        private static readonly Dictionary<string, string> _storedData = new Dictionary<string, string>();
        private static bool _startingNewSave = true;

        /// <summary>
        /// True for the whole run when no save existed at Init, also after the first save of the new
        /// game has been written.
        /// </summary>
        public static bool StartingNewSave => _startingNewSave;

        public static readonly ALVETRO.Event OnGameSaved = new ALVETRO.Event();

        private static string SaveFilePath => Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);

        public static void Init()
        {
            _modules.Clear();
            _storedData.Clear();

            if (File.Exists(SaveFilePath))
            {
                SaveFile saveFile = JsonUtility.FromJson<SaveFile>(File.ReadAllText(SaveFilePath));
                foreach (ModuleSerializedData record in saveFile?.modules ?? new List<ModuleSerializedData>())
                {
                    _storedData[record.Name] = record.SerializedData;
                }
            }

            _startingNewSave = _storedData.Count == 0;
        }

        public static void RegisterModule(Type moduleType, SaveLoadingModule module)
        {
            _modules[moduleType] = module;
        }

        /// <summary>
        /// False, with null, when the module is not registered or has nothing stored (a new game).
        /// </summary>
        public static bool TryDeserializeAndGetModuleSaveData(Type moduleType, out ISaveData saveData)
        {
            saveData = null;

            if (!_modules.TryGetValue(moduleType, out SaveLoadingModule module) ||
                !_storedData.TryGetValue(moduleType.FullName, out string serializedData) ||
                string.IsNullOrEmpty(serializedData))
            {
                return false;
            }

            try
            {
                saveData = JsonUtility.FromJson(serializedData, module.SaveDataType) as ISaveData;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            return saveData != null;
        }

        public static bool TryDeserializeAndGetModuleSaveData<T>(Type moduleType, out T saveData) where T : ISaveData
        {
            if (TryDeserializeAndGetModuleSaveData(moduleType, out ISaveData data) && data is T typedData)
            {
                saveData = typedData;
                return true;
            }

            saveData = default;
            return false;
        }

        /// <summary>
        /// Gathers every registered module's state and rewrites the save file. A module whose
        /// PerformSave returns null keeps what it had stored before.
        /// </summary>
        public static void SaveAllModules()
        {
            foreach (KeyValuePair<Type, SaveLoadingModule> entry in _modules)
            {
                ISaveData saveData = entry.Value.PerformSave?.Invoke();
                if (saveData != null)
                {
                    _storedData[entry.Key.FullName] = JsonUtility.ToJson(saveData);
                }
            }

            var saveFile = new SaveFile();
            foreach (KeyValuePair<string, string> entry in _storedData)
            {
                var record = new ModuleSerializedData(entry.Key);
                record.SetSerializedData(entry.Value);
                saveFile.modules.Add(record);
            }

            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(SaveFilePath, JsonUtility.ToJson(saveFile));

            OnGameSaved.Invoke();
        }
    }
}
