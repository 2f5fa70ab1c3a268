/*
 * Tracks collected note and photo ids, saves and restores them through SaveLoadingController, and
 * handles picking journal items up in the scene. Preinit registers the save module. Init reloads
 * the ids, registers the interaction handler and adds every uncollected JournalItemView as an
 * interactable keyed by its transform. A pickup runs PerformPickUp, which removes the view and
 * calls AddJournalItem; that raises JournalItemAdded for a new id.
 */
using System;
using System.Collections.Generic;
using MIVEREX.Interactables;
using MIVEREX.SaveLoading;
using UnityEngine;

namespace MIVEREX.Journal
{
    [Serializable]
    public class JournalSaveData : ISaveData
    {
        public List<string> NotesIds = new List<string>();
        public List<string> PhotosIds = new List<string>();
    }

    /// <summary>
    /// The notes and photos the player has collected, in pickup order. The ones lying in the scene
    /// (JournalItemView) are picked up by interaction.
    /// </summary>
    public static class JournalController
    {
        /// <summary>
        /// Raised with the item type and id, only after a new id has been stored.
        /// </summary>
        public static readonly ALVETRO.Event<JournalItemType, string> JournalItemAdded = new ALVETRO.Event<JournalItemType, string>(false);

        private static readonly List<string> _notesIds = new List<string>();
        private static readonly List<string> _photosIds = new List<string>();
        /// <summary>
        /// Maps an interactable transform back to its view. The interaction handlers index it
        /// directly, so a target that is not present throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Transform, JournalItemView> _itemViews = new Dictionary<Transform, JournalItemView>();

        /// <summary>
        /// These return the live lists, so callers can change the collected set without going
        /// through AddJournalItem.
        /// </summary>
        public static List<string> NotesIds => _notesIds;
        public static List<string> PhotosIds => _photosIds;

        public static void Preinit()
        {
            var module = new SaveLoadingModule();
            module.SaveDataType = typeof(JournalSaveData);
            // Copies are saved, so pickups made later do not change save data already produced.
            module.PerformSave = () => new JournalSaveData
            {
                NotesIds = new List<string>(_notesIds),
                PhotosIds = new List<string>(_photosIds)
            };
            SaveLoadingController.RegisterModule(typeof(JournalController), module);
        }

        public static void Init()
        {
            // Cleared before loading, so a second Init does not duplicate the ids.
            _notesIds.Clear();
            _photosIds.Clear();

            // Without save data both lists stay empty.
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(JournalController), out JournalSaveData saveData))
            {
                _notesIds.AddRange(saveData.NotesIds);
                _photosIds.AddRange(saveData.PhotosIds);
            }

            _itemViews.Clear();
            // Pickup is instant: isOverTimeInteraction is always false, the end handler does
            // nothing, and the context text is empty.
            InteractablesController.RegisterInteractionHandler(InteractableType.JournalItem, new InteractionHandlerInitData
            {
                interactionDistanceHandler = target => _itemViews[target].InteractionDistance,
                interactionStartHandler = StartPickUp,
                interactionPerformHandler = PerformPickUp,
                interactionEndHandler = _ => { },
                isOverTimeInteraction = _ => false,
                getInteractionName = target => _itemViews[target].InteractionName,
                getInteractionContext = _ => string.Empty,
            });

            // Items already in the journal are gone from the world.
            foreach (JournalItemView view in UnityEngine.Object.FindObjectsOfType<JournalItemView>())
            {
                if (CheckIfHasJournalItem(view.JournalItemType, view.JournalItemID))
                {
                    view.gameObject.SetActive(false);
                    continue;
                }

                // Only uncollected views enter the map, so only they can be targeted by an
                // interaction.
                _itemViews[view.transform] = view;
                InteractablesController.AddInteractable(view.transform, InteractableType.JournalItem);
            }
        }

        /// <summary>
        /// Clears JournalItemAdded: its listeners are never removed by their owners.
        /// </summary>
        public static void Deinit()
        {
            JournalItemAdded.Clear();
            _itemViews.Clear();
        }

        /// <summary>
        /// Records a picked-up note or photo; one already held, or an id the database does not
        /// know, changes nothing and returns false.
        /// </summary>
        public static bool AddJournalItem(JournalItemType type, string id)
        {
            // Any type other than Note is treated as a photo.
            List<string> ids = type == JournalItemType.Note ? _notesIds : _photosIds;
            // An id counts as known when the matching database list has an entry with that id.
            bool known = type == JournalItemType.Note ? JournalDatabase.GetNote(id) != null : JournalDatabase.GetPhoto(id) != null;
            if (!known || ids.Contains(id)) return false;

            ids.Add(id);
            JournalItemAdded.Invoke(type, id);
            return true;
        }

        /// <summary>
        /// Starting a pickup always succeeds and reports the view's interaction distance as its
        /// range.
        /// </summary>
        private static InteractionResult StartPickUp(InteractionContext context) => new InteractionResult
        {
            succeded = true,
            interactableType = InteractableType.JournalItem,
            interactionRange = _itemViews[context.target].InteractionDistance,
        };

        private static InteractionResult PerformPickUp(InteractionContext context)
        {
            JournalItemView view = _itemViews[context.target];
            // The view leaves the interactable system and the map before the journal is updated,
            // so the same view cannot be picked up twice.
            InteractablesController.RemoveInteractable(context.target);
            _itemViews.Remove(context.target);
            view.gameObject.SetActive(false);
            // The result is ignored. An id that is already held or unknown still takes the view
            // out of the world.
            AddJournalItem(view.JournalItemType, view.JournalItemID);

            return new InteractionResult
            {
                succeded = true,
                interactableType = InteractableType.JournalItem,
                interactionRange = view.InteractionDistance,
            };
        }

        public static bool IsNoteCollected(string id) => _notesIds.Contains(id);

        public static bool IsPhotoCollected(string id) => _photosIds.Contains(id);

        /// <summary>
        /// Types other than Note fall through to the photo list, as in AddJournalItem.
        /// </summary>
        public static bool CheckIfHasJournalItem(JournalItemType type, string id) =>
            type == JournalItemType.Note ? IsNoteCollected(id) : IsPhotoCollected(id);
    }
}
