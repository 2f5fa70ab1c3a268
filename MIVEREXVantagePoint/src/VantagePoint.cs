/*
 * Empty marker component; VantagePointController finds each instance at Init to register it.
 */
using MIVEREX;
using UnityEngine;

namespace MIVEREX.VantagePoint
{
    public class VantagePoint : MonoBehaviour
    {
    }
}
