// Stand-in for Cinemachine's Cinemachine.CinemachineVirtualCamera: holds the followed transform; nothing is rendered.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }
    }
}
