using System.Collections.Generic;

namespace ALVETRO.UI.Navigation
{
    /// <summary>
    /// Regions made up front so that creating one at run time does not allocate; it grows when
    /// empty.
    /// </summary>
    public class UIRegionPool
    {
        private readonly Stack<UIRegion> _regions;

        public UIRegionPool(int capacity)
        {
            _regions = new Stack<UIRegion>(capacity);
            for (int i = 0; i < capacity; i++)
                _regions.Push(new UIRegion());
        }

        public UIRegion GetItemFromPool() => _regions.Count > 0 ? _regions.Pop() : new UIRegion();
    }
}
