/*
 * A singleton asset listing journal notes and photos. The static accessors read Instance, find
 * items by id with a linear search, and return null when the id is absent.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Gui.Databases;
using UnityEngine;

namespace MIVEREX.Journal
{
    [Serializable]
    public class NoteData
    {
        [SerializeField] private string id;
        [SerializeField] private string noteTitle;
        [SerializeField] private string noteContent;

        public string Id => id;
        public string NoteTitle => noteTitle;
        public string NoteContent => noteContent;
    }

    [CreateAssetMenu(menuName = "Modules/Journal/Database")]
    public class JournalDatabase : ScriptableSingleton<JournalDatabase>
    {
        [SerializeField] private List<NoteData> notes = new List<NoteData>();
        [SerializeField] private List<PhotoData> photos = new List<PhotoData>();

        public static IReadOnlyList<NoteData> NotesDatabase => Instance.notes;
        public static IReadOnlyList<PhotoData> PhotosDatabase => Instance.photos;

        /// <summary>
        /// If ids repeat, the first entry with a matching id wins.
        /// </summary>
        public static NoteData GetNote(string id) => Instance.notes.Find(n => n.Id == id);

        public static PhotoData GetPhoto(string id) => Instance.photos.Find(p => p.Id == id);

        /// <summary>
        /// Builds a new list of ids on every call, in asset order. Every type other than Note
        /// yields photo ids.
        /// </summary>
        public static IReadOnlyList<string> GetIdsByType(JournalItemType type) =>
            type == JournalItemType.Note ? Instance.notes.ConvertAll(n => n.Id) : Instance.photos.ConvertAll(p => p.Id);
    }
}
