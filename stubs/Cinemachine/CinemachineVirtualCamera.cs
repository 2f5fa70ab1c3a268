// Stand-in for Cinemachine's Cinemachine.CinemachineVirtualCamera, with the brain's part: the main camera follows what the virtual camera follows; nothing is rendered.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        private bool m_Placed;

        public Transform Follow { get; set; }

        /// <summary>Stand-in only: where the rig holds the camera from what it follows (its body's follow offset).</summary>
        public Vector3 FollowOffset { get; set; } = new Vector3(0f, 0f, -10f);

        /// <summary>
        /// After the frame's Update, as the brain does: the rig keeps its offset from what it follows and the main camera
        /// goes with it, put at the rig (with its rotation) the first time, then moved by as much as the rig moves, so a
        /// displacement given to the camera meanwhile (a shake) stays on top.
        /// </summary>
        private void LateUpdate()
        {
            if (Follow == null || Camera.main == null) return;
            Vector3 rig = Follow.position + FollowOffset;
            Transform camera = Camera.main.transform;
            if (m_Placed) camera.position += rig - transform.position;
            else camera.SetPositionAndRotation(rig, transform.rotation);
            m_Placed = true;
            transform.position = rig;
        }
    }
}
