// Stand-in for Unity UI's UnityEngine.UI.GridLayoutGroup: places its object's active children in cells, row after row.
namespace UnityEngine.UI
{
    /// <summary>
    /// A grid of a fixed column count (constraintCount): the first active child at the object's position, the next ones
    /// to its right, a new row cellSize.y lower after each constraintCount. Unity lays out after LateUpdate, before
    /// drawing; here LateUpdate places the children each frame.
    /// </summary>
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public int constraintCount { get; set; } = 2;

        private void LateUpdate()
        {
            int cell = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                child.localPosition = new Vector3(cell % constraintCount * cellSize.x, -(cell / constraintCount) * cellSize.y, 0f);
                cell++;
            }
        }
    }
}
