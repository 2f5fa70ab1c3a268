/*
 * Computes a 2D convex hull by Graham scan. It finds the lowest point (leftmost on ties), sorts
 * the input in place around it by angle, then keeps only clockwise turns. The hull comes out
 * clockwise, starting at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ALVETRO.Algorithms
{
    public static class ConvexHull
    {
        private static int Orientation(Vector2 a, Vector2 b, Vector2 c)
        {
            // Twice the signed area of triangle abc, positive for a counter-clockwise turn; for
            // example (0,0),(1,0),(0,1) gives 1.
            double p = a.x * (b.y - c.y) + b.x * (c.y - a.y) + c.x * (a.y - b.y);
            if (p < 0) return -1;
            if (p > 0) return 1;
            return 0; // collinear
        }
 
        private static float DistSq(Vector2 a, Vector2 b) => (a.x - b.x)*(a.x - b.x) + (a.y - b.y)*(a.y - b.y);
 
        public static void FindConvexHull(List<Vector2> input, List<Vector2> results)
        {
            results.Clear();
            if (input.Count < 3)
            {
                return;
            }

            Vector2 p0 = input[0];

            foreach (Vector2 p in input)
            {
                if (p.y < p0.y || (p.y == p0.y && p.x < p0.x))
                {
                    p0 = p;
                }
            }
            // Sorts by descending polar angle around p0, nearer points first when collinear; p0
            // itself sorts first because its distance to itself is zero.
            input.Sort(( a1, b1) =>
            {
                int o = Orientation(p0, a1, b1);
                if (o == 0) return DistSq(p0, a1).CompareTo(DistSq(p0, b1));
                return o >= 0 ? 1 : -1;
            });
            foreach (Vector2 p in input)
            {
                // Pops counter-clockwise and collinear turns, so collinear points drop out; a unit
                // square yields (0,0),(0,1),(1,1),(1,0).
                while (results.Count > 1 && Orientation(results[results.Count - 2], results[results.Count - 1], p) >= 0)
                {
                    results.RemoveAt(results.Count - 1);
                }
                results.Add(p);
            }
            
            // Fewer than three survivors means the points enclose no area, such as when all are
            // collinear.
            if (results.Count < 3)
            {
                results.Clear();
            }
        }
    }
}
