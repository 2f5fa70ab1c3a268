/*
 * Holds one lootable slot's item and count as a read-only item. Init sets both, and Reset returns
 * them to null and zero so the slot object can be reused.
 */
using MIVEREX.Items;

namespace MIVEREX.Lootables
{
    public class LootableSlotState : IReadOnlyItem
    {
        private Item? _item;
        public Item? Item => _item;

        private int _containedItemCount;
        public int ContainedItemCount => _containedItemCount;

        public ItemTargetSlot ExpectedTargetSlot => ItemTargetSlot.None;

        public void Init(Item item, int count)
        {
            _item = item;
            _containedItemCount = count;
        }

        /// <summary>
        /// A slot whose Item is null counts as empty when LootableState scans for free slots.
        /// </summary>
        public void Reset()
        {
            _item = null;
            _containedItemCount = 0;
        }
    }
}
