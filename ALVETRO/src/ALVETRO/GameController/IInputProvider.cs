/*
 * Contract for an input backend. Initialize registers connect, disconnect and controller-type
 * callbacks and Deinitialize pairs with it. PollAllInputs reports the frame's state.
 */
using System;
using UnityEngine;

namespace ALVETRO.GameController
{
    public interface IInputProvider
    {
        /// <summary>
        /// Down and up values are ScanCode bitmasks for inputs that changed this frame.
        /// </summary>
        void PollAllInputs(out uint downInputsThisFrame,
                           out uint upInputsThisFrame,
                           out Vector2 leftStick,
                           out Vector2 rightStick,
                           out Vector2 mousePos);

        void Initialize(Action onConnected, Action onDisconnected, Action<ControllerType> controllerTypeCallback);
    
        void Deinitialize();
    
        void PollControllers();
       
        void SetAllowExitToHome(bool isAllowed);
        
        void OnGUI();
    }
}
