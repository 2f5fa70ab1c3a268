/*
 * Tracks runtime state for one lootable: a fixed array of reusable slot objects plus search,
 * activation, storage, identity and respawn fields. The constructor allocates capacity slots once
 * and resets them. Init fills the state for each use, and Reset returns it to an empty Container
 * for reuse as a pool element. Slot objects are never replaced; only their contents change.
 */
using System.Collections.Generic;
using ALVETRO;
using ALVETRO.Pooling;
using MIVEREX.Items;

namespace MIVEREX.Lootables
{
    public class LootableState : IPoolElement
    {
        /// <summary>
        /// The length is fixed at construction, and every entry is non-null.
        /// </summary>
        private readonly LootableSlotState[] _containedItems;

        public IReadOnlyList<LootableSlotState> ContainedItems => _containedItems;

        private bool _searched;
        public bool Searched => _searched;

        private bool _wasActivated;
        public bool WasActivated => _wasActivated;

        private bool _supportsStorage;
        public bool SupportsStorage => _supportsStorage;

        private GUID _id;
        public GUID ID => _id;

        public bool IsPlayerBody;
        public LootableView View;
        public float TimeToRespawn;
        public LootableType Type;
        /// <summary>
        /// Counts occupied slots, not summed stack counts. For example, slots holding 5 and 2 items
        /// plus one empty slot give 2.
        /// </summary>
        public int ContainedItemCount
        {
            get
            {
                int itemsInContainer = 0;

                foreach (LootableSlotState item in _containedItems)
                {
                    if (item.Item != null)
                    {
                        itemsInContainer++;
                    }
                }

                return itemsInContainer;
            }
        }

        public LootableState(int capacity)
        {
            _containedItems = new LootableSlotState[capacity];

            for (int i = 0; i < _containedItems.Length; i++)
            {
                _containedItems[i] = new LootableSlotState();
            }

            Reset();
        }

        /// <summary>
        /// IsPlayerBody and WasActivated keep their current values.
        /// </summary>
        public void Init(IReadOnlyList<ItemStateStack> itemsToSet, LootableView view, LootableType type, bool supportsStorage, GUID id)
        {
            _supportsStorage = supportsStorage;
            _searched = false;
            _id = id;
            View = view;
            Type = type;
            TimeToRespawn = 0;

            if(itemsToSet != null)
            {
                for (int i = 0; i < _containedItems.Length; i++)
                {
                    // Only the first min(capacity, itemsToSet.Count) slots are written. With
                    // capacity 4 and 2 stacks, slots 2 and 3 keep their previous contents, and any
                    // stacks past capacity are dropped.
                    if (i < itemsToSet.Count)
                    {
                        _containedItems[i].Init(itemsToSet[i].item, itemsToSet[i].count);
                    }
                }
            }
        }

        /// <summary>
        /// ID and SupportsStorage are left unchanged here; Init overwrites them.
        /// </summary>
        public void Reset()
        {
            View = null;
            IsPlayerBody = false;
            _searched = false;
            _wasActivated = false;
            Type = LootableType.Container;
            TimeToRespawn = 0f;
            ClearSlots();
        }

        public void SetSearched()
        {
            _searched = true;
        }

        public void ClearSearched()
        {
            _searched = false;
        }

        /// <summary>
        /// Only Reset sets this back to false.
        /// </summary>
        public void SetActivated()
        {
            _wasActivated = true;
        }

        /// <summary>
        /// Insert item if there is space.
        /// </summary>
        /// <param name="stack">The stack of items we attempt to find an empty spot for.</param>
        /// <returns>True if the item was added, false otherwise.</returns>
        public bool TryAddItem(ItemStateStack stack)
        {
            // Takes the first empty slot in index order and places the stack whole, without
            // merging it into a slot that already holds the same item.
            foreach (LootableSlotState slot in _containedItems)
            {
                if(slot.Item == null)
                {
                    slot.Init(stack.item, stack.count);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// slotID must be in 0..capacity-1 or the array access throws. Any existing contents are
        /// overwritten.
        /// </summary>
        public void InitSlot(int slotID, ItemStateStack contents)
        {
            _containedItems[slotID].Init(contents.item, contents.count);
        }

        public void ResetSlot(int slotID)
        {
            _containedItems[slotID].Reset();
        }

        public void ClearSlots()
        {
            foreach (LootableSlotState item in _containedItems)
            {
                item.Reset();
            }
        }
    }
}
