#if UNITY_EDITOR
using ALVETRO.Editor;
using ALVETRO.Utility;
using UnityEditor;

namespace MIVEREX.Fishing
{
    [CustomEditor(typeof(FishingSpotView))]
    public class FishingSpotViewController : GuidComponentController<FishingSpotView>
    {
    }
}
#endif
