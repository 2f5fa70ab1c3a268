using UnityEngine;

namespace ALVETRO
{
    public static class MathExtensions
    {
        public static Vector2 xz(this Vector3 v) => new Vector2(v.x, v.z);
        public static Vector2 xy(this Vector3 v) => new Vector2(v.x, v.y);
        public static Vector3 xyz(this Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static Vector3 x0z(this Vector3 v) => new Vector3(v.x, 0f, v.z);

        /// <summary>
        /// Point on the horizontal circle around center; normalizedAngle is a fraction of a turn.
        /// </summary>
        public static Vector3 GetPointAroundPosition(this Vector3 center, float normalizedAngle, float radius)
        {
            float angle = normalizedAngle * 2f * Mathf.PI;
            return center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
        }

        /// <summary>
        /// Uniformly random point of the horizontal disc of radius around position.
        /// </summary>
        public static Vector3 GetRandomPointAroundPosition(Vector3 position, float radius)
        {
            return GetPointAroundPosition(position, Random.Range(0f, 1f), radius * Mathf.Sqrt(Random.Range(0f, 1f)));
        }
    }
}
