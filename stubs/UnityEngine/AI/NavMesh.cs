// Stand-in for Unity's navigation module (UnityEngine.AI: NavMesh, NavMeshAgent, NavMeshPath, ...): the walkable surface is the top of the colliders on the "Ground" layer; an agent walks straight to its destination.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
    }

    /// <summary>The mesh is the top of the "Ground" colliders: sampling finds the ground above or below the point, a path is the straight line.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static readonly string[] s_Areas = { "Walkable", "Not Walkable", "Jump", "Humanoid" };

        /// <summary>Index of a named area (Walkable 0, Not Walkable 1, Jump 2, others from 3); -1 for an empty name.</summary>
        public static int GetAreaFromName(string areaName)
        {
            if (string.IsNullOrEmpty(areaName)) return -1;
            int i = System.Array.IndexOf(s_Areas, areaName);
            return i >= 0 ? i : 3;
        }

        public static NavMeshBuildSettings GetSettingsByIndex(int index) => new NavMeshBuildSettings { agentTypeID = index };

        /// <summary>The highest ground surface within maxDistance above or below the point (a ray down from maxDistance above it); false where there is none.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            bool found = Physics.Raycast(sourcePosition + Vector3.up * maxDistance, Vector3.down, out RaycastHit ground, 2f * maxDistance,
                1 << LayerMask.NameToLayer("Ground"));
            hit = new NavMeshHit { position = found ? ground.point : sourcePosition };
            return found;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
        {
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    /// <summary>
    /// After each frame's Update a moving agent steps straight toward its destination at speed x Time.deltaTime,
    /// facing its way, and drops its path on arrival (hasPath false, remainingDistance 0). Path computation is
    /// immediate (pathPending is always false); isStopped freezes it in place with velocity zero.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        private static readonly List<NavMeshAgent> s_Moving = new();
        private Vector3 m_Destination;

        static NavMeshAgent()
        {
            Engine.Ticked += Step;
            Engine.Resetting += s_Moving.Clear;
        }

        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public bool isOnNavMesh => isActiveAndEnabled;
        public NavMeshPathStatus pathStatus { get; private set; } = NavMeshPathStatus.PathComplete;

        public Vector3 destination
        {
            get => hasPath ? m_Destination : transform.position;
            set => SetDestination(value);
        }

        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, m_Destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            m_Destination = target;
            hasPath = true;
            pathStatus = NavMeshPathStatus.PathComplete;
            if (!s_Moving.Contains(this)) s_Moving.Add(this);
            return true;
        }

        /// <summary>Walks to the path's last corner; an invalid or empty path clears the current one.</summary>
        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.m_Corners.Length == 0)
            {
                ResetPath();
                pathStatus = NavMeshPathStatus.PathInvalid;
                return false;
            }
            return SetDestination(path.m_Corners[path.m_Corners.Length - 1]);
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        private static void Step()
        {
            float dt = Time.deltaTime;
            for (int i = s_Moving.Count - 1; i >= 0; i--)
            {
                NavMeshAgent agent = s_Moving[i];
                if (agent == null || !agent.hasPath)
                {
                    if (agent != null) agent.velocity = Vector3.zero;
                    s_Moving.RemoveAt(i);
                    continue;
                }
                if (!agent.isActiveAndEnabled || agent.isStopped || dt <= 0f)
                {
                    agent.velocity = Vector3.zero;
                    continue;
                }
                Vector3 position = agent.transform.position;
                Vector3 toGo = agent.m_Destination - position;
                float distance = toGo.magnitude;
                float step = agent.speed * dt;
                if (distance <= step)
                {
                    agent.transform.position = agent.m_Destination;
                    agent.ResetPath();
                    s_Moving.RemoveAt(i);
                    continue;
                }
                Vector3 direction = toGo / distance;
                agent.transform.position = position + direction * step;
                agent.velocity = direction * agent.speed;
                var flat = new Vector3(direction.x, 0f, direction.z);
                if (flat.sqrMagnitude > 1e-6f) agent.transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
