/*
 * Runtime record for one trap: the transform and collider are set only through Init, while the
 * countdown and the full flag are public fields written directly.
 */
using UnityEngine;

namespace MIVEREX.Enemies
{
    [System.Serializable]
    public class TrapState
    {
        Transform _mainTransform;
        Collider _mainCollider;

        public Transform MainTransform => _mainTransform;
        public Collider MainCollider => _mainCollider;
        public float TimeLeft;
        public bool TrapFull;

        public void Init(Transform mainTransform, Collider mainCollider, float timer)
        {
            _mainCollider = mainCollider;
            _mainTransform = mainTransform;
            TimeLeft = timer;
            // Init clears the full flag, so a reused record starts out empty.
            TrapFull = false;
        }
    }
}
