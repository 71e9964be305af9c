// Stand-in for the Cinemachine package (not here): the enabled CinemachineCamera follows its target
// from a fixed distance along its own view direction, and the main Camera takes its pose.
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct CameraTarget
    {
        public Transform TrackingTarget;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        private const float Distance = 10f;

        public CameraTarget Target;

        /// <summary>
        /// Keeps its rotation (set by the scripts) and stands Distance behind the target along
        /// it, so the target stays in the middle of the view.
        /// </summary>
        private void LateUpdate()
        {
            if (Target.TrackingTarget)
            {
                transform.position = Target.TrackingTarget.position - transform.forward * Distance;
            }

            var main = Camera.main;
            if (main)
            {
                main.transform.position = transform.position;
                main.transform.rotation = transform.rotation;
            }
        }
    }
}
