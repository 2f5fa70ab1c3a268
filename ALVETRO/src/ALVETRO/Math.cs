using UnityEngine;

namespace ALVETRO
{
    /// <summary>
    /// 2-D geometry tests.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Rectangle of any rotation given by three corners in order; points on the edge count.
        /// </summary>
        public static bool IsPointInRectangle(Vector2 bottomLeft, Vector2 topLeft, Vector2 topRight, Vector2 point)
        {
            Vector2 side = topLeft - bottomLeft;
            Vector2 top = topRight - topLeft;
            float alongSide = Vector2.Dot(point - bottomLeft, side);
            float alongTop = Vector2.Dot(point - topLeft, top);
            return alongSide >= 0f && alongSide <= Vector2.Dot(side, side)
                && alongTop >= 0f && alongTop <= Vector2.Dot(top, top);
        }

        /// <summary>
        /// Axis-aligned rectangle [min, max]; points on the edge count.
        /// </summary>
        public static bool IsPointInRectangle(Vector2 point, Vector2 min, Vector2 max) =>
            point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;

        /// <summary>
        /// True when the point, relative to the circle's centre, is within radius and inside the
        /// sector swept counter-clockwise from segmentStart to segmentEnd.
        /// </summary>
        public static bool CircleSegmentContainsPoint(float radius, Vector2 segmentStart, Vector2 segmentEnd, Vector2 pointRelativeToCenter)
        {
            if (pointRelativeToCenter.sqrMagnitude > radius * radius)
                return false;

            bool afterStart = Cross(segmentStart, pointRelativeToCenter) >= 0f;
            bool beforeEnd = Cross(pointRelativeToCenter, segmentEnd) >= 0f;
            // A sector wider than half a turn is everything but the part outside both edges.
            return Cross(segmentStart, segmentEnd) >= 0f ? afterStart && beforeEnd : afterStart || beforeEnd;
        }

        /// <summary>
        /// Nearest point of the axis-aligned box [bottomLeft, topRight] to point; a point inside is
        /// its own nearest point.
        /// </summary>
        public static Vector2 GetNearestPointInPerimeter(Vector2 point, Vector2 bottomLeft, Vector2 topRight)
        {
            return new Vector2(
                Mathf.Clamp(point.x, Mathf.Min(bottomLeft.x, topRight.x), Mathf.Max(bottomLeft.x, topRight.x)),
                Mathf.Clamp(point.y, Mathf.Min(bottomLeft.y, topRight.y), Mathf.Max(bottomLeft.y, topRight.y)));
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
    }
}
