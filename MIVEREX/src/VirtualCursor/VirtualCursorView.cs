/*
 * Wraps a virtual mouse cursor for other code: it shows or hides a root object, sets the cursor
 * speed, exposes the virtual Mouse device and its id, finds the nearest Canvas above this object,
 * and sets its local scale.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace MIVEREX.VirtualCursor
{
    public class VirtualCursorView : MonoBehaviour
    {
        [SerializeField] private GameObject mainGameobject;
        [SerializeField] private VirtualMouseInput cursor;
        public void SetVisible(bool visible)
        {
            mainGameobject.SetActive(visible);
        }
        public void SetSpeed(int speed)
        {
            // The int speed is widened to the float cursorSpeed field.
            cursor.cursorSpeed = speed;
        }
        public int GetVirtualMouseID()
        {
            // Without a virtual mouse device, -1 stands in for the id.
            if (cursor.virtualMouse != null)
                return cursor.virtualMouse.deviceId;
            return -1;
        }
        public Mouse GetVirtualMouse()
        {
            return cursor.virtualMouse;
        }
        public Canvas GetNearestCanvasParent()
        {
            Canvas canvas = null;
            // The search starts at the parent, so a Canvas on this object itself is skipped; null
            // comes back when no ancestor has one.
            Transform parent = transform.parent;
            while (parent != null)
            {
                if (parent.TryGetComponent(out canvas))
                {
                    return canvas;
                }
                parent =  parent.parent;
            }
            return canvas;
        }

        public void SetScale(Vector3 scale)
        {
            transform.localScale = scale;
        }
    }
}
