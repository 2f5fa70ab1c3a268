/*
 * Rectangle held as serializable min and max corner points.
 */
using System;
using UnityEngine;

namespace ALVETRO
{
    [Serializable]
    public struct Rectangle
    {
        public Vector2 min, max;
    }
}
