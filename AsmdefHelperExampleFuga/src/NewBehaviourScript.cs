/*
 * Defines a Unity component whose Start and Update callbacks do nothing.
 */
using UnityEngine;

namespace AsmdefHelper.Example.Fuga
{
    public class NewBehaviourScript : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
