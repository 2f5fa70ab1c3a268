using System;

namespace MIVEREX.Items
{
    /// <summary>
    /// A count of one concrete item, as containers hold them.
    /// </summary>
    [Serializable]
    public struct ItemStateStack
    {
        public Item item;
        public int count;

        public ItemStateStack(Item item, int count)
        {
            this.item = item;
            this.count = count;
        }
    }
}
