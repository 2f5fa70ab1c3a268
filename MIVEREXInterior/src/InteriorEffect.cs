using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Interior
{
    using Debug = UnityEngine.Debug;
    public class InteriorEffect: MonoBehaviour
    {
        [SerializeField]
        [DropdownAttribute("GetAllInteriorIDs")]
        string interiorID;
        [SerializeField] bool overrideAmbientLight;
        [SerializeField] Color ambientLightColor;

        void Start()
        {
            InteriorController.PlayerInteriorStateChanged.AddListener(OnInteriorChanged);
        }

        void OnDestroy()
        {
            InteriorController.PlayerInteriorStateChanged.RemoveListener(OnInteriorChanged);
        }

        void OnInteriorChanged(bool isInside, InteriorEffect effect)
        {
            if (isInside && effect == this)
            {
                foreach (Light l in activeLights)
                {
                    l.enabled = true;
                }
            }
            else
            {
                foreach (Light l in activeLights)
                {
                    l.enabled = false;
                }
            }
        }

        #region Properties

        public bool OverrideAmbientLight => overrideAmbientLight;
        public Color AmbientLightColor => ambientLightColor;
        public float Range => range;
        public string InteriorID => interiorID;
        public List<Light> InteriorLights => interiorLights;

        #endregion

        [SerializeField]
        float range = 10f;
        [SerializeField]
        List<Light> interiorLights = new();
        [SerializeField]
        List<Light> activeLights = new();


#if UNITY_EDITOR

        static IReadOnlyList<string> GetAllInteriorIDs()
        {
            return InteriorsSettingsBase.GetAllInteriorIDs();
        }

        private void OnValidate()
        {
            Light[] lights = transform.parent.GetComponentsInChildren<Light>(true);
            if (!lights.SequenceEqual(interiorLights))
            {
                Debug.Log("Recreating lights list for interior " + transform.parent.gameObject.name + ".");
                interiorLights.Clear();
                interiorLights.AddRange(lights);
            }
        }
#endif
    }
}
