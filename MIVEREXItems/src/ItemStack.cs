using System;

namespace MIVEREX.Items
{
    /// <summary>
    /// A count of one item kind, as loot tables, requirements and selections name it.
    /// </summary>
    [Serializable]
    public struct ItemStack
    {
        public ItemDefinition item;
        public int count;

        public ItemStack(ItemDefinition item, int count)
        {
            this.item = item;
            this.count = count;
        }
    }
}
