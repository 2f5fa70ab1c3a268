using UnityEngine;

namespace MIVEREX.Player
{
    /// <summary>
    /// The outcome of one PlayerController.Move call.
    /// </summary>
    public struct MovementResult
    {
        public float MovementSpeed;
        public Vector3 PreviousPosition;
        public Vector3 NewPosition;
    }
}
