/*
 * MonoBehaviour that holds the instantiated model of one dropped item. Init turns off shadow
 * casting, motion vectors and light probes on all of the model's renderers, and Deinit destroys
 * the model so the view can be pooled. The view controller uses the bounding box to rest the model
 * on a surface.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace MIVEREX.Items
{
    public class DroppedItemView : MonoBehaviour
    {
        /// <summary>
        /// One scratch list is shared by all views and cleared before each fill.
        /// </summary>
        private static List<Renderer> _renderers = new List<Renderer>();

        private GameObject _itemModel;
        public GameObject ItemModel => _itemModel;

        public void Init(GameObject itemVisuals)
        {
            _itemModel = itemVisuals;

            _renderers.Clear();
            _itemModel.GetComponentsInChildren(_renderers);
            foreach (var renderer in _renderers)
            {
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                renderer.lightProbeUsage = LightProbeUsage.Off;
            }
        }
        public void Deinit()
        {
            Destroy(_itemModel);
        }

        /// <summary>
        /// Returns empty bounds, with zero centre and size, when there is no model.
        /// </summary>
        public Bounds GetItemModelBoundingBox()
        {
            // Uses the renderer on the model's root object, or else the first one found on its children.
            if(_itemModel != null)
                return _itemModel.GetComponentInChildren<Renderer>(true).bounds;

            return new Bounds();
        }
    }
}
