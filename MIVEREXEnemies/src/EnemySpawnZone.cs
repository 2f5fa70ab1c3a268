/*
 * Defines a rectangular area, centered on its transform and rotated with it, listing which enemy
 * IDs may spawn while the spawn controller's target stands inside it. IsPositionInArea moves a
 * point into the zone's local frame before testing it against the rectangle, and the
 * selected-object gizmo draws that same rectangle.
 */
using System.Collections.Generic;
using UnityEngine;
using ALVETRO;

namespace MIVEREX.Enemies
{
    public class EnemySpawnZone : MonoBehaviour
    {
        [Range(0.0f, 1_000.0f), SerializeField]
        private float width;
        
        [Range(0.0f, 1_000.0f), SerializeField]
        private float height;

        [SerializeField] private List<EnemyID> spawnableEnemyIDs;
        
        public float Width => width;
        public float Height => height;
        public IReadOnlyList<EnemyID> SpawnableEnemyIDs => spawnableEnemyIDs;

        /// <summary>
        /// Subtracting the position and applying the inverse rotation undoes the zone's placement,
        /// so the rectangle test can be axis-aligned. The bounds are ±width/2 and ±height/2, the
        /// same half-extents the gizmo draws along local x and z; for example, width 10 and height
        /// 4 give bounds of ±5 and ±2.
        /// </summary>
        public bool IsPositionInArea(Vector3 position)
        {
            position -= transform.position;

            position = Quaternion.Inverse(transform.rotation) * position;

            return Math.IsPointInRectangle(position.xz(), new Vector2(-width / 2.0f, -height / 2.0f), new Vector2(width / 2.0f, height / 2.0f));
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            
            Vector3 topLeft = new Vector3(-width / 2.0f, 0.0f, -height / 2.0f);
            topLeft = transform.rotation * topLeft;
            topLeft += transform.position;

            Vector3 bottomLeft = new Vector3(-width / 2.0f, 0.0f, height / 2.0f);
            bottomLeft = transform.rotation * bottomLeft;
            bottomLeft += transform.position;
            
            Vector3 bottomRight = new Vector3(width / 2.0f, 0.0f, height / 2.0f);
            bottomRight = transform.rotation * bottomRight;
            bottomRight += transform.position;
            
            Vector3 topRight = new Vector3(width / 2.0f, 0.0f, -height / 2.0f);
            topRight = transform.rotation * topRight;
            topRight += transform.position;
            
            Gizmos.DrawLine(topLeft, topRight);
            Gizmos.DrawLine(topLeft, bottomLeft);
            Gizmos.DrawLine(bottomRight, bottomLeft);
            Gizmos.DrawLine(bottomRight, topRight);
        }
    }
}
