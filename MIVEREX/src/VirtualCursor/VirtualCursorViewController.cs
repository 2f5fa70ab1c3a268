/*
 * Drives a virtual mouse device owned by the first VirtualCursorView found in the scene. Init must
 * run before LateUpdate, which each frame clamps the device position to the screen, writes it back
 * into the input state and rescales the cursor view against its canvas. Visibility changes are
 * deferred to the end of the frame.
 */
using System;
using ALVETRO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace MIVEREX.VirtualCursor
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Runtime controller class for the virtual cursor view component.
    /// Handles Init, itself and exposes static methods for setting cursor visibility.
    /// </summary>
    public class VirtualCursorViewController
    {
        private static Mouse virtualMouse;
        private static VirtualCursorView cursorView;
        private static InputSettings settings;
        private static Canvas virtualCursorParentCanvas;

        private static bool isCursorVisible;
        public static bool IsCursorVisible => isCursorVisible;

        public static void Init(InputSettings inputSettings)
        {
            settings = inputSettings;
            cursorView = UnityEngine.Object.FindFirstObjectByType<VirtualCursorView>();
            // Requires a VirtualCursorView in the scene, because cursorView is used here without a
            // null check.
            virtualMouse = cursorView.GetVirtualMouse();
            virtualCursorParentCanvas = cursorView.GetNearestCanvasParent();
            
            SetCursorVisible(false);
        }

        public static void Deinit()
        {
            // Only the view is cleared. After this, SetCursorVisible skips the view and
            // GetVirtualMouseID returns -1.
            cursorView = null;
        }

        public static void LateUpdate()
        {
            Vector2 mousePosition = virtualMouse.position.value;
            // Keeps the pointer within 0..Screen.width and 0..Screen.height.
            mousePosition.x = Mathf.Clamp(mousePosition.x, 0, Screen.width);
            mousePosition.y = Mathf.Clamp(mousePosition.y, 0, Screen.height);
            
            // Moving the virtual mouse
            try
            {
                InputState.Change(virtualMouse.position, mousePosition);
            }
            catch (Exception e)
            {
                Debug.LogException(e);    
            }
            
            // Uses the inverse of the canvas scale to hold the cursor's on-screen size fixed: a
            // canvas scale of 2 gives a cursor scale of 0.5. The clamp prevents division by zero.
            cursorView.SetScale(Vector3.one * (1.0f / Mathf.Clamp(virtualCursorParentCanvas.transform.localScale.x, 0.0001f, float.MaxValue)));
        }

        public static void SetCursorVisible(bool visible)
        {
            // The flag also changes inside the deferred call, so IsCursorVisible returns the old
            // value until the end of the frame.
            CoroutineUtility.InvokeAtEndOfFrame(() =>
            {
                isCursorVisible = visible;
                
                if (cursorView != null)
                {
                    cursorView.SetVisible(visible);
                }
            });
        }

        public static int GetVirtualMouseID()
        {
            if (cursorView != null)
            {
                return cursorView.GetVirtualMouseID();
            }

            return -1;
        }
    }
}
