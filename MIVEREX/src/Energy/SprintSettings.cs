using UnityEngine;

namespace MIVEREX.Energy
{
    /// <summary>
    /// Running-stamina speeds as fractions of the full bar per second; both must stay in 0..1.
    /// </summary>
    [System.Serializable]
    public class SprintSettings
    {
        [SerializeField] private float sprintStaminaRegainSpeed;
        [SerializeField] private float sprintStaminaDepleteSpeed;

        public float SprintStaminaRegainSpeed => sprintStaminaRegainSpeed;
        public float SprintStaminaDepleteSpeed => sprintStaminaDepleteSpeed;
    }
}
