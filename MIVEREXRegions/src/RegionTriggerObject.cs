/*
 * Defines a region as a polygon whose corners are this object's child transforms, taken in child
 * order. Awake splits it into triangles by ear clipping and builds a bounding box in _bounds.
 * ContainsPoint tests a position against the box and then against each triangle, and
 * RegionsController calls it every frame. Triangulation runs only from Awake, so later moves of
 * the children are not picked up.
 */
using System.Collections.Generic;
using UnityEngine;
using ALVETRO;
using UnityEngine.Pool;

namespace MIVEREX.Regions
{
    public class RegionTriggerObject : MonoBehaviour
    {
        [SerializeField] private Color color = Color.green;

        [SerializeField, RegionDataReference]
        private GUID regionID;

        public GUID GUID => regionID;

        /// <summary>
        /// Flat list holding three corners per triangle, which ContainsPoint reads in steps of
        /// three.
        /// </summary>
        private readonly List<Vector2> _triangles = new List<Vector2>();
        private Rect _bounds;

        private readonly Vector3[] polyGizmo = new Vector3[3];

        public bool ContainsPoint(Vector3 point)
        {
            var p = point.xz();

            // The box check rejects far points cheaply. With fewer than three children no
            // triangles exist, so the result is false whatever the box holds.
            if (!_bounds.Contains(p)) return false;

            for (var i = 2; i < _triangles.Count; i+=3)
            {
                var a = _triangles[i-2];
                var b = _triangles[i-1];
                var c = _triangles[i];

                if (InsideTriangle(a,b,c,p)) return true;
            }

            return false;
        }

        private void Awake()
        {
            UpdateTriangles();
        }

        private void UpdateTriangles()
        {
            // Clear buffers
            _triangles.Clear();

            if (transform.childCount < 3)
                return;

            // working copy of the polygon vertices
            using var __ = CollectionPool<List<(Vector2, int)>, (Vector2, int)>.Get(out var vertices);

            // Starts as a 0.1 by 0.1 rectangle at the first child and only grows, so the box can
            // reach up to 0.1 past that child.
            _bounds = new Rect(transform.GetChild(0).position.xz(), Vector3.one * .1f);

            for (int i = 0; i < transform.childCount; i++)
            {
                var t = transform.GetChild(i);
                var v = t.position.xz();
                vertices.Add((v, i));
                
                // Calculate bounds
                _bounds.xMin = Mathf.Min(v.x, _bounds.xMin);
                _bounds.xMax = Mathf.Max(v.x, _bounds.xMax);
                _bounds.yMin = Mathf.Min(v.y, _bounds.yMin);
                _bounds.yMax = Mathf.Max(v.y, _bounds.yMax);
            }

            // Ear clipping expects clockwise order on the XZ plane, so counter-clockwise input is
            // reversed.
            var signedArea = 0f;
            // Shoelace sum. A unit square listed (0,0),(1,0),(1,1),(0,1) gives 0+1+1+0 = 2, which
            // is positive, so the list is reversed.
            for (int i = 0; i < vertices.Count; i++)
            {
                var p0 = vertices[i].Item1;
                var p1 = vertices[(i + 1) % vertices.Count].Item1;
                signedArea += p0.x * p1.y - p1.x * p0.y;
            }
            if (signedArea > 0)
                vertices.Reverse();

            var maxIterationCount = 0;
            // Each pass clips at most one ear: the first vertex from index 1 on that is convex and
            // has no other vertex inside its triangle. If a pass finds no ear, the list is
            // unchanged and passes repeat until the counter passes 10,000, which keeps the
            // triangles found so far.
            while (vertices.Count > 2)
            {
                for (var i = 1; i < vertices.Count; i++)
                {
                    var curr = vertices[i];
                    // Wraps to 0 for the last vertex, which closes the polygon.
                    var next = (i + 1) % vertices.Count;
                    var nextVertex = vertices[next];
                    var prev = vertices[i - 1];

                    if (!IsConvex(prev.Item1, curr.Item1, nextVertex.Item1))
                        continue;

                    var triangleIsClear = true;

                    for (var j = 0; j < vertices.Count; j++)
                    {
                        // The ear's own corners are skipped. Because InsideTriangle returns true
                        // for a collinear triple, a flat ear is blocked whenever any other vertex
                        // remains.
                        if (j == i || j == i - 1 || j == next)
                            continue;

                        if (!InsideTriangle(prev.Item1, curr.Item1, nextVertex.Item1, vertices[j].Item1))
                            continue;

                        triangleIsClear = false;
                        break;
                    }

                    if (!triangleIsClear)
                        continue;

                    _triangles.Add(prev.Item1);
                    _triangles.Add(curr.Item1);
                    _triangles.Add(nextVertex.Item1);

                    vertices.RemoveAt(i);
                    break;
                }

                maxIterationCount += 1;
                if (maxIterationCount > 10_000)
                {
                    return;
                }
            }
        }

        private float AngleCW(Vector2 a, Vector2 b)
        {
            float dot = Vector2.Dot(b, a);
            float angleCW = Mathf.Atan2(b.x * a.y - b.y * a.x, dot);
            if (angleCW < 0)
                angleCW = (2 * Mathf.PI) + angleCW;
            return angleCW;
        }

        /// <summary>
        /// Measures the counter-clockwise turn from prev-curr to next-curr. On the clockwise square
        /// (0,0),(0,1),(1,1),(1,0) at corner (0,1), those vectors are (0,-1) and (1,0), which give
        /// cross 1, dot 0 and angle π/2, so the corner is convex. Collinear corners give π and also
        /// count as convex.
        /// </summary>
        private bool IsConvex(Vector2 prev, Vector2 curr, Vector2 next)
        {
            var a = prev - curr;
            var b = next - curr;
            var angle = AngleCW(b, a);
            return angle <= Mathf.PI;
        }

        /// <summary>
        /// Barycentric test in which u weights v3-v1 and v weights v2-v1. det is the squared cross
        /// product of those edges, so it is near zero only for collinear or coincident corners.
        /// Example: v1=(0,0), v2=(0,1), v3=(1,0), p=(0.25,0.25) gives det 1, u=v=0.25 and u+v=0.5,
        /// so p is inside.
        /// </summary>
        private bool InsideTriangle(Vector2 v1, Vector2 v2, Vector2 v3, Vector2 p)
        {
            var v0 = v3 - v1;
            var v02 = v2 - v1;
            var v20 = p - v1;

            var dot00 = Vector2.Dot(v0, v0);
            var dot01 = Vector2.Dot(v0, v02);
            var dot02 = Vector2.Dot(v0, v20);
            var dot11 = Vector2.Dot(v02, v02);
            var dot12 = Vector2.Dot(v02, v20);

            var det = dot00 * dot11 - dot01 * dot01;

            if (Mathf.Abs(det) < 1e-20)
                return true;

            var invDenom = 1 / det;
            var u = (dot11 * dot02 - dot01 * dot12) * invDenom;
            var v = (dot00 * dot12 - dot01 * dot02) * invDenom;

            return (u >= 0) && (v >= 0) && (u + v < 1);
        }
    }
}
