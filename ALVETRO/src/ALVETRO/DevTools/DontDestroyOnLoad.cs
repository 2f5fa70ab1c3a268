/*
 * Keeps its GameObject alive across scene loads, marked once in Awake.
 */
using UnityEngine;

namespace ALVETRO.DevTools
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
