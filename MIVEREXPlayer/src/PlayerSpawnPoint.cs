/*
 * Marks a scene position as a player spawn point, with a serialized ID and a default flag.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Player
{
    public class PlayerSpawnPoint : MonoBehaviour
    {
        [field: SerializeField] public GUID ID { get; private set; }
        [field: SerializeField] public bool IsDefault { get; private set; }
    }
}
