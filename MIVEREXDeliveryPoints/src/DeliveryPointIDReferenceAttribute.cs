/*
 * Declares an empty Unity PropertyAttribute that only tags fields.
 */
using UnityEngine;

namespace MIVEREX.DeliveryPoints
{
    public class DeliveryPointIDReferenceAttribute : PropertyAttribute
    {

    }
}
