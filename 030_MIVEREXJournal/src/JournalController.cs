using System;
using System.Collections.Generic;
using MIVEREX.SaveLoading;

namespace MIVEREX.Journal
{
    [Serializable]
    public class JournalSaveData : ISaveData
    {
        public List<string> NotesIds = new List<string>();
        public List<string> PhotosIds = new List<string>();
    }

    /// <summary>
    /// The notes and photos the player has collected, in pickup order.
    /// </summary>
    public static class JournalController
    {
        public static readonly ALVETRO.Event<JournalItemType, string> JournalItemAdded = new ALVETRO.Event<JournalItemType, string>(false);

        private static readonly List<string> _notesIds = new List<string>();
        private static readonly List<string> _photosIds = new List<string>();

        public static List<string> NotesIds => _notesIds;
        public static List<string> PhotosIds => _photosIds;

        public static void Preinit()
        {
            var module = new SaveLoadingModule();
            module.SaveDataType = typeof(JournalSaveData);
            module.PerformSave = () => new JournalSaveData
            {
                NotesIds = new List<string>(_notesIds),
                PhotosIds = new List<string>(_photosIds)
            };
            SaveLoadingController.RegisterModule(typeof(JournalController), module);
        }

        public static void Init()
        {
            _notesIds.Clear();
            _photosIds.Clear();

            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(JournalController), out JournalSaveData saveData))
            {
                _notesIds.AddRange(saveData.NotesIds);
                _photosIds.AddRange(saveData.PhotosIds);
            }
        }

        /// <summary>
        /// Clears JournalItemAdded: its listeners are never removed by their owners.
        /// </summary>
        public static void Deinit()
        {
            JournalItemAdded.Clear();
        }

        /// <summary>
        /// Records a picked-up note or photo; one already held, or an id the database does not
        /// know, changes nothing and returns false.
        /// </summary>
        public static bool AddJournalItem(JournalItemType type, string id)
        {
            List<string> ids = type == JournalItemType.Note ? _notesIds : _photosIds;
            bool known = type == JournalItemType.Note ? JournalDatabase.GetNote(id) != null : JournalDatabase.GetPhoto(id) != null;
            if (!known || ids.Contains(id)) return false;

            ids.Add(id);
            JournalItemAdded.Invoke(type, id);
            return true;
        }

        public static bool IsNoteCollected(string id) => _notesIds.Contains(id);

        public static bool IsPhotoCollected(string id) => _photosIds.Contains(id);

        public static bool CheckIfHasJournalItem(JournalItemType type, string id) =>
            type == JournalItemType.Note ? IsNoteCollected(id) : IsPhotoCollected(id);
    }
}
