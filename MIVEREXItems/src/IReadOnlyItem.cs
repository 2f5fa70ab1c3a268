/*
 * Read-only view of an item, its contained count and expected slot.
 */
namespace MIVEREX.Items {
    public interface IReadOnlyItem {
        public Item? Item { get; }
        public int ContainedItemCount { get; }
        public ItemTargetSlot ExpectedTargetSlot { get; }
    }
}
