using UnityEngine;

namespace ALVETRO.Utility
{
    /// <summary>
    /// Scene object with a persistent id, set when the component is added in the editor and kept
    /// in the scene; saves key on it.
    /// </summary>
    public class GUIDComponent : MonoBehaviour
    {
        [SerializeField] private GUID id;

        public GUID ID => id;

        protected virtual void Reset()
        {
            id = GUID.Generate();
        }

        // For pools that give each copy of a prefab its own id.
        internal void AssignNewID()
        {
            id = GUID.Generate();
        }
    }
}
