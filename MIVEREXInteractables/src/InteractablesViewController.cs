/*
 * Scene singleton for the interactables view that adds no members of its own.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Interactables
{
    public class InteractablesViewController : MonoSingleton<InteractablesViewController>
    {
    }
}
