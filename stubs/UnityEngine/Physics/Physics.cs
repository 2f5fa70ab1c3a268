// Stand-in for Unity's physics module (UnityEngine.Physics, RaycastHit, Collider, BoxCollider): queries over the axis-aligned bounds of the enabled colliders in the loaded scenes, and OnTriggerEnter for overlapping trigger bounds; no simulation.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public Collider() { PhysicsTriggers.Ensure(); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World bounds; a plain collider is a unit box scaled by its transform.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        internal bool IsLive => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The axis-aligned box around the transformed corners.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 half = size * 0.5f;
                var b = new Bounds(transform.TransformPoint(center - half), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + new Vector3(
                        (i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
                return b;
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        /// <summary>The nearest collider whose bounds the ray enters within maxDistance; a ray starting inside a collider does not hit it.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (Collider collider in Live(layerMask))
            {
                if (!Enter(collider.bounds, origin, dir, out float t, out Vector3 normal) || t > maxDistance) continue;
                if (found && t >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * t, normal = normal, distance = t, collider = collider };
            }
            return found;
        }

        /// <summary>True when the box (its axis-aligned extent after rotation) overlaps any collider's bounds.</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask)
        {
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * new Vector3(
                    (i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            foreach (Collider collider in Live(layermask))
                if (collider.bounds.Intersects(box)) return true;
            return false;
        }

        internal static IEnumerable<Collider> Live(int layerMask)
        {
            foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (collider.IsLive && (layerMask & (1 << collider.gameObject.layer)) != 0)
                    yield return collider;
        }

        /// <summary>Slab test: distance at which the ray enters the box from outside, and that face's normal.</summary>
        private static bool Enter(Bounds b, Vector3 origin, Vector3 dir, out float tEnter, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity;
            normal = Vector3.zero;
            float tExit = float.PositiveInfinity;
            Vector3 bmin = b.min, bmax = b.max;
            float[] os = { origin.x, origin.y, origin.z }, ds = { dir.x, dir.y, dir.z };
            float[] los = { bmin.x, bmin.y, bmin.z }, his = { bmax.x, bmax.y, bmax.z };
            for (int axis = 0; axis < 3; axis++)
            {
                float o = os[axis], d = ds[axis], lo = los[axis], hi = his[axis];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
                }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tEnter >= 0f;
        }
    }

    /// <summary>
    /// After each frame's Update: a trigger collider whose bounds start to overlap another live collider's (on another
    /// object) gets OnTriggerEnter(other) sent to its object, and the other object gets OnTriggerEnter(trigger).
    /// A pair that stops overlapping can enter again.
    /// </summary>
    internal static class PhysicsTriggers
    {
        private static readonly HashSet<(Collider, Collider)> s_Touching = new();
        private static bool s_Hooked;

        internal static void Ensure()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.Ticked += Step;
            Engine.Resetting += s_Touching.Clear;
        }

        private static void Step()
        {
            var live = new List<Collider>(Physics.Live(~0));
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in live)
            {
                if (!trigger.isTrigger) continue;
                Bounds tb = trigger.bounds;
                foreach (Collider other in live)
                {
                    if (other.gameObject == trigger.gameObject || !tb.Intersects(other.bounds)) continue;
                    if (other.isTrigger && now.Contains((other, trigger))) continue;
                    now.Add((trigger, other));
                }
            }
            var entered = new List<(Collider, Collider)>();
            foreach (var pair in now)
                if (!s_Touching.Contains(pair)) entered.Add(pair);
            s_Touching.Clear();
            s_Touching.UnionWith(now);
            foreach ((Collider trigger, Collider other) in entered)
            {
                if (trigger.IsLive && other.IsLive) trigger.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
                if (trigger.IsLive && other.IsLive) other.gameObject.SendMessage("OnTriggerEnter", trigger, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
