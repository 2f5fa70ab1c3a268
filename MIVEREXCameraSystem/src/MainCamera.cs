using UnityEngine;

namespace MIVEREX.CameraSystem
{
    /// <summary>
    /// Marks the gameplay camera; CameraController drives the Camera on this object.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class MainCamera : MonoBehaviour
    {
    }
}
