/*
 * Serializable endpoint pairs, p1 and p2, in 2D and 3D.
 */
using System;
using UnityEngine;

namespace ALVETRO
{
    [Serializable]
    public struct Line2D
    {
        public Vector2 p1, p2;
    }

    [Serializable]
    public struct Line3D
    {
        public Vector3 p1, p2;
    }
}
