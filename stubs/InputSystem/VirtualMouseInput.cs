// Stand-in for the Input System's UnityEngine.InputSystem.UI.VirtualMouseInput: owns a virtual Mouse device (not the current mouse) whose position the game moves with InputState.Change.
namespace UnityEngine.InputSystem.UI
{
    public class VirtualMouseInput : MonoBehaviour
    {
        private Mouse m_VirtualMouse;

        public float cursorSpeed { get; set; } = 400f;

        /// <summary>Created on first use and added to InputSystem.devices, without becoming Mouse.current.</summary>
        public Mouse virtualMouse
        {
            get
            {
                if (m_VirtualMouse == null)
                {
                    InputSystem.Ensure();
                    m_VirtualMouse = new Mouse();
                    m_VirtualMouse.name = "VirtualMouse";
                    InputSystem.Register(m_VirtualMouse);
                }
                return m_VirtualMouse;
            }
        }
    }
}
