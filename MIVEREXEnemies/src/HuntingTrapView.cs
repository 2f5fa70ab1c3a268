/*
 * Scene component on each trap object that switches between the default and caught visuals,
 * toggles the trap's collider and swaps the material on child meshes, so the controllers never
 * touch the children directly.
 */
using UnityEngine;

namespace MIVEREX.Enemies
{
    public class HuntingTrapView : MonoBehaviour
    {
        [SerializeField]
        private GameObject defaultTrapVisuals;

        [SerializeField]
        private GameObject caughtTrapVisuals;

        [SerializeField]
        private Collider boxCollider;

        public void SetCaught(bool caught)
        {
            defaultTrapVisuals.SetActive(!caught);
            caughtTrapVisuals.SetActive(caught);
        }

        public void SetMaterialOnMeshRenderers(Material material)
        {
            // Assigning sharedMaterial changes the material reference on each renderer without
            // creating a separate copy for it.
            foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
                renderer.sharedMaterial = material;
        }

        public void SetColliderEnabled(bool enabled)
        {
            boxCollider.enabled = enabled;
        }
    }
}
