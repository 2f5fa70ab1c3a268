/*
 * Drives the visuals of one cooking spot. An activity value from 0 to 1 scales its temperature
 * zone range, and crossing zero turns the fire objects and audio on or off and notifies the
 * controller. SetEnabled also toggles the colliders.
 */
using MIVEREX.Temperature;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Cooking
{
    public class CookingSpotView : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] activeStateObjects;
        [SerializeField]
        private bool isInitiallyActive = true;
        [SerializeField]
        private TemperatureZone temperatureZone;
        [SerializeField]
        private CookingSpotType cookingSpotType;
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private MeshRenderer[] meshRenderers;
        [SerializeField]
        private List<Collider> colliders;

        private float _initialColorizationRadius;
        private float _initialTintRadius;
        /// <summary>
        /// Starts false, so the first positive activity value turns the spot on.
        /// </summary>
        private bool _isActive;

        public bool IsInitiallyActive
        {
            get
            {
                return isInitiallyActive;
            }
        }

        public CookingSpotType CookingSpotType
        {
            get
            {
                return cookingSpotType;
            }
        }

        public void Start()
        {
            // The range at start is kept as the full-size radius that later values scale.
            _initialTintRadius = temperatureZone.Range;
        }

        public void UpdateColorizationAndTintRadius(float currentPercentageVisualsValue)
        {
            // Example: a base range of 10 and a value of 0.25 give a range of 2.5; a value of 0
            // shrinks it to 0 and turns the spot off.
            temperatureZone.Range = _initialTintRadius * currentPercentageVisualsValue;
            bool isActive = currentPercentageVisualsValue > 0;
            // The state changes only when zero is crossed, so repeated positive values neither
            // restart the audio nor notify the controller again.
            if (isActive != _isActive)
            {
                SetActive(isActive);
            }
        }

        public void SetMaterialOnAllMeshRenderers(Material material)
        {
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.material = material;
            }
        }

        public void SetEnabled(bool isEnabled)
        {
            foreach (Collider collider in colliders)
            {
                collider.enabled = isEnabled;
            }
            // Unlike the activity path, this always calls SetActive, even when the state is
            // unchanged.
            SetActive(isEnabled);
        }

        /// <summary>
        /// Updates fire objects and audio together and notifies the controller with this spot's
        /// transform when the spot turns on.
        /// </summary>
        private void SetActive(bool isActive)
        {
            _isActive = isActive;
            if (isActive)
            {
                CookingController.ActivateCookingSpot(transform);
            }
            foreach (GameObject activeStateObject in activeStateObjects)
            {
                activeStateObject.SetActive(isActive);
            }

            if (isActive)
            {
                audioSource.Play();
            }
            else
            {
                audioSource.Stop();
            }
        }
    }
}
