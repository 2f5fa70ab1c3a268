// Stand-in for Unity's UnityEngine.Camera, Light, Graphics, DynamicGI and Gizmos: a perspective camera for screen/world maths, lights as values, drawing does nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Field of view and near clip plane are fixed at Unity's defaults in this stub, whereas a
        /// Unity camera lets each be set per camera.
        /// </summary>
        private const float FieldOfView = 60f;
        private const float NearClipPlane = 0.3f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }

        private static float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        private static float TanHalfFov => Mathf.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>x, y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Mathf.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(local.x / (z * TanHalfFov * Aspect) * 0.5f + 0.5f,
                               local.y / (z * TanHalfFov) * 0.5f + 0.5f,
                               local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }

        /// <summary>position.z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = Screen.width > 0 ? position.x / Screen.width : 0.5f;
            float vy = Screen.height > 0 ? position.y / Screen.height : 0.5f;
            float z = position.z;
            var local = new Vector3((vx - 0.5f) * 2f * z * TanHalfFov * Aspect, (vy - 0.5f) * 2f * z * TanHalfFov, z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, NearClipPlane));
            return new Ray(origin, origin - transform.position);
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
