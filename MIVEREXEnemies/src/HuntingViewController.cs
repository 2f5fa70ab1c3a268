/*
 * Keeps trap visuals in step with HuntingController events. Init indexes every HuntingTrapView in
 * the scene by transform, including inactive pooled ones. It then subscribes, so that placing a
 * trap enables its collider and applies the settings material, and a catch shows the caught
 * visuals. Init reads HuntingController.Settings, so it has to run after HuntingController.Init.
 */
using MIVEREX.Items;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Enemies
{
    public static class HuntingViewController
    {
        private static HuntingSettings _settings;

        private static Dictionary<Transform, HuntingTrapView> _allTrapViews = new Dictionary<Transform, HuntingTrapView>(16);

        public static void Init()
        {
            _settings = HuntingController.Settings;

            foreach(HuntingTrapView trapView in GameObject.FindObjectsByType<HuntingTrapView>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                _allTrapViews.Add(trapView.transform, trapView);

            HuntingController.OnTrapBecameFull.AddListener(OnTrapBecameFull);
            HuntingController.OnTrapPlaced.AddListener(OnTrapPlaced);
        }

        public static void Deinit()
        {

        }

        private static void OnTrapPlaced(Transform transform, TrapState state)
        {            
            // The transform must be one found during Init; the indexer throws for any other.
            _allTrapViews[transform].SetCaught(false);
            _allTrapViews[transform].SetColliderEnabled(true);
            _allTrapViews[transform].SetMaterialOnMeshRenderers(_settings.Material);
        }

        private static void OnTrapBecameFull(Transform transform, TrapState state, IReadOnlyList<ItemStack> loot)
        {
            _allTrapViews[transform].SetCaught(true);
        }
    }
}
