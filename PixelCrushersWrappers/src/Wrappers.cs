using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PixelCrushers.Wrappers
{
    /// <summary>
    /// Empty subclass so the component appears under this Add Component menu path. All behavior
    /// comes from the base class.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Common/UI/UI Text Color")]
    public class UITextColor : PixelCrushers.UITextColor { }

    /// <summary>
    /// Sends a Unity Event when the GameObject collides with another with 
    /// specified tag.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Common/UnityEvents/Collision Event")]
    public class CollisionEvent : PixelCrushers.CollisionEvent { }

    /// <summary>
    /// Sends a Unity Event when the GameObject disappears. A GameObject
    /// disappears if it becomes disabled, it is destroyed, or the scene
    /// is unloaded.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Common/UnityEvents/Disappear Event")]
    public class DisappearEvent : PixelCrushers.DisappearEvent { }

    /// <summary>
    /// Sends a Unity Event after a specified delay.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Common/UnityEvents/Timed Event")]
    public class TimedEvent : PixelCrushers.TimedEvent { }

    /// <summary>
    /// Sends a Unity Event when the GameObject triggers another with specified 
    /// tag.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Common/UnityEvents/Trigger Event")]
    public class TriggerEvent : PixelCrushers.TriggerEvent { }

}

namespace PixelCrushers
{

    /// <summary>
    /// Specifies a 2D or 3D object.
    /// </summary>
    public enum Dimension { Is2D, Is3D };

    /// <summary>
    /// Unity serializes enum fields as their integer values, so inserting or reordering members
    /// changes what existing saved settings mean. Append new members at the end.
    /// </summary>
    public enum EncodingType
    {
        /// <summary>
        /// First member, so it is the value of an unassigned field.
        /// </summary>
        Default,
        ASCII,
        Unicode,
        UTF7,
        UTF8,
        UTF32,
        /// <summary>
        /// Underscores stand in for hyphens, which C# identifiers cannot contain.
        /// </summary>
        ISO_8859_1
    };

    /// <summary>
    /// Game time mode is similar to Unity's Time.timeScale. 
    /// 
    /// * UnityStandard: Use Time.timeScale to control game speed and Time.deltaTime as delta time. 
    /// * Realtime: Set Time.timeScale = 1, scale Time.fixedDeltaTime, and use unscaledDeltaTime for delta time.
    /// * Manual: Set Time.timeScale = 1, scale Time.fixedDeltaTime, and use internal delta time.
    /// </summary>
    public enum GameTimeMode { UnityStandard, Realtime, Manual }

    /// <summary>
    /// Message type for HelpBox when using inspectors.
    /// </summary>
    public enum HelpBoxMessageType { None, Info, Warning, Error }

    /// <summary>
    /// Lets code hand a specific EventSystem to a component. Because the property has a setter,
    /// implementers must accept assignment and not only expose one.
    /// </summary>
    public interface IEventSystemUser
    {
        UnityEngine.EventSystems.EventSystem eventSystem { get; set; }
    }

    public interface IMessageHandler
    {
        /// <summary>
        /// Receives each delivered message as a single MessageArgs value.
        /// </summary>
        void OnMessage(MessageArgs messageArgs);
    }

    /// <summary>
    /// Standard input devices supported by PlayerInputManager.
    /// </summary>
    public enum InputDevice { Joystick, Keyboard, Mouse, Touch }

    /// <summary>
    /// The same serialization rule applies here: append new modes rather than reorder them.
    /// </summary>
    public enum SceneValidationMode { LoadingScene, LoadingSavedGame, RestartingGame }
}
