using UnityEngine;

namespace MIVEREX.CameraSystem
{
    using Time = UnityEngine.Time;

    /// <summary>
    /// The gameplay camera: answers what is in view when the camera is centred on a point of the
    /// ground, and shakes on request. "Centred on" means at the same offset from that point as the
    /// camera now has from the ground point it looks at.
    /// </summary>
    public static class CameraController
    {
        const float MAX_GROUND_DISTANCE = 1000f;

        static Camera _camera;
        static bool _isShaking;
        static float _shakeIntensity;
        static float _shakeFrequency;
        static float _shakeTime;
        static Vector3 _shakeOffset;

        public static Camera MainCamera => _camera;

        public static void Init()
        {
            var marker = Object.FindAnyObjectByType<MainCamera>();
            _camera = marker != null ? marker.GetComponent<Camera>() : Camera.main;
            _isShaking = false;
            _shakeOffset = Vector3.zero;
        }

        /// <summary>
        /// The shake moves the camera along its own right and up axes by at most the intensity,
        /// frequency times a second, on top of wherever the camera is put.
        /// </summary>
        public static void Update()
        {
            Transform cameraTransform = _camera.transform;
            cameraTransform.position -= _shakeOffset;
            _shakeOffset = Vector3.zero;

            if (!_isShaking)
                return;

            _shakeTime += Time.deltaTime;
            float phase = _shakeTime * _shakeFrequency * 2f * Mathf.PI;
            _shakeOffset = (cameraTransform.right * Mathf.Sin(phase) + cameraTransform.up * Mathf.Sin(phase * 1.7f + 1f)) * _shakeIntensity;
            cameraTransform.position += _shakeOffset;
        }

        public static void StartCameraShake(float intensity, float frequency)
        {
            _isShaking = true;
            _shakeIntensity = intensity;
            _shakeFrequency = frequency;
            _shakeTime = 0f;
        }

        public static void StopCameraShake()
        {
            _isShaking = false;
        }

        /// <summary>
        /// True when any part of the bounds would be in view with the camera centred on
        /// targetPosition.
        /// </summary>
        public static bool IsTargetOnScreen(Vector3 targetPosition, Bounds bounds)
        {
            Vector3 shift = GetLookPoint(targetPosition.y) - targetPosition;
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            bool inFront = false;

            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 viewportPoint = _camera.WorldToViewportPoint(corner + shift);
                if (viewportPoint.z <= 0f)
                    continue;

                inFront = true;
                minX = Mathf.Min(minX, viewportPoint.x);
                maxX = Mathf.Max(maxX, viewportPoint.x);
                minY = Mathf.Min(minY, viewportPoint.y);
                maxY = Mathf.Max(maxY, viewportPoint.y);
            }

            return inFront && maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f;
        }

        /// <summary>
        /// The ground points, at worldPosition's height, under the bottom-left and top-right
        /// corners of the screen with the camera centred on worldPosition.
        /// </summary>
        public static (Vector3 bottomLeft, Vector3 topRight) GetCameraBottomLeftAndTopRightCornersInWorldSpace(Vector3 worldPosition)
        {
            Vector3 shift = worldPosition - GetLookPoint(worldPosition.y);
            Vector3 bottomLeft = GetGroundPointUnderScreenPoint(0f, 0f, worldPosition.y) + shift;
            Vector3 topRight = GetGroundPointUnderScreenPoint(Screen.width, Screen.height, worldPosition.y) + shift;
            return (bottomLeft, topRight);
        }

        /// <summary>
        /// Walks from targetPosition along direction, flattened to the ground, to the edge of the
        /// view with the camera centred there, then offset further: an offset of 0 is just off
        /// screen.
        /// </summary>
        public static Vector3 GetOffScreenPositionInDirection(Vector3 direction, Vector3 targetPosition, float offset)
        {
            direction.y = 0f;
            direction = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.forward;

            Vector3 shift = targetPosition - GetLookPoint(targetPosition.y);
            float y = targetPosition.y;
            Vector3[] view =
            {
                GetGroundPointUnderScreenPoint(0f, 0f, y) + shift,
                GetGroundPointUnderScreenPoint(Screen.width, 0f, y) + shift,
                GetGroundPointUnderScreenPoint(Screen.width, Screen.height, y) + shift,
                GetGroundPointUnderScreenPoint(0f, Screen.height, y) + shift,
            };

            // The view on the ground is a convex quadrangle around the target; the nearest edge
            // crossed along the direction is where the view ends.
            float exitDistance = MAX_GROUND_DISTANCE;
            for (int i = 0; i < view.Length; i++)
            {
                Vector3 a = view[i];
                Vector3 edge = view[(i + 1) % view.Length] - a;
                float denominator = direction.x * edge.z - direction.z * edge.x;
                if (Mathf.Abs(denominator) < 1e-6f)
                    continue;

                Vector3 toA = a - targetPosition;
                float distance = (toA.x * edge.z - toA.z * edge.x) / denominator;
                float along = (toA.x * direction.z - toA.z * direction.x) / denominator;
                if (distance > 0f && along >= 0f && along <= 1f)
                    exitDistance = Mathf.Min(exitDistance, distance);
            }

            return targetPosition + direction * (exitDistance + offset);
        }

        /// <summary>
        /// Where the camera's view axis meets the ground at the given height.
        /// </summary>
        static Vector3 GetLookPoint(float groundHeight)
        {
            Transform cameraTransform = _camera.transform;
            return GetGroundPoint(cameraTransform.position, cameraTransform.forward, groundHeight);
        }

        static Vector3 GetGroundPointUnderScreenPoint(float x, float y, float groundHeight)
        {
            Ray ray = _camera.ScreenPointToRay(new Vector3(x, y, 0f));
            return GetGroundPoint(ray.origin, ray.direction, groundHeight);
        }

        /// <summary>
        /// A ray that never comes down to the ground ends at the greatest distance instead.
        /// </summary>
        static Vector3 GetGroundPoint(Vector3 origin, Vector3 direction, float groundHeight)
        {
            float distance = direction.y < -1e-6f ? (groundHeight - origin.y) / direction.y : MAX_GROUND_DISTANCE;
            distance = Mathf.Clamp(distance, 0f, MAX_GROUND_DISTANCE);
            return origin + direction * distance;
        }
    }
}
