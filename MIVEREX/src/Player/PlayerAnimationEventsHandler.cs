/*
 * Forwards the footstep and swoosh calls, which carry a foot index or nothing, to two static
 * events that any listener can subscribe to without holding a reference to this component.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Player
{
    public class PlayerAnimationEventsHandler : MonoBehaviour
    {
        public static readonly ALVETRO.Event<int> OnFootstep = new(false);
        public static readonly ALVETRO.Event OnSwoosh = new(false);

        public void AEv_Footstep(int footIndex)
        {
            OnFootstep.Invoke(footIndex);
        }
        public void AEv_Swoosh()
        {
            OnSwoosh.Invoke();
        }

        private void OnDestroy()
        {
            // The events are static and shared, so they are cleared when this component is
            // destroyed.
            OnFootstep.Clear();
            OnSwoosh.Clear();
        }
    }
}
