/*
 * Marks a scene object as a tier-unlock point. isInitiallyActive is the inspector default read at
 * Init, and IsActive is set by TiersUnlockViewController.
 */
using UnityEngine;

namespace MIVEREX.Items.Tiers
{
    public class TiersUnlockView : MonoBehaviour
    {
        [SerializeField]
        private bool isInitiallyActive = true;

        private bool _isActive;

        public bool IsInitiallyActive
        {
            get { return isInitiallyActive; }
        }

        public bool IsActive
        {
            get { return _isActive; }
        }

        public void SetActive(bool isActive)
        {
            _isActive = isActive;
        }
    }
}
