/*
 * Counter-rotates a child against its parent's rotation changes and then eases that offset back to
 * identity, so the child reaches the parent's new rotation over several frames instead of snapping
 * to it. Each Update measures how much the parent turned since the previous frame and folds the
 * inverse of that turn into the offset. It then slerps the offset toward identity, writes it as
 * the local rotation and records the parent's pose for the next frame.
 */
using UnityEngine;

namespace Elbevo.Game.Utils
{
    /// <summary>
    /// Keeps the visual-child relative pose to the parent while the parent moves/rotates around.
    /// </summary>
    public class RotationSmoother : MonoBehaviour
    {
        [Header("Smoothing")]
        [SerializeField]
        private bool smoothRotation = false;
        
        [SerializeField]
        private float rotationSmoothSpeed = 15f;
        
        [SerializeField]
        private float teleportThreshold = 5f;
        
        private bool _isSmoothingRotation;
        
        private Transform _parentTransform;
        private Vector3 _lastParentPosition;
        private Quaternion _lastParentRotation;

        private Quaternion _visualRotationOffset = Quaternion.identity;

        private void Awake()
        {
            _parentTransform = transform.parent;
        }

        /// <summary>
        /// Turning smoothing on resyncs the stored parent rotation, so the next Update measures
        /// only the turn made after this call.
        /// </summary>
        public void SetSmoothRotation(bool value)
        {
            _isSmoothingRotation = value;

            if (_isSmoothingRotation)
            {
                _lastParentRotation = _parentTransform.rotation;
            }
        }

        public bool IsSmoothingRotation => _isSmoothingRotation;
        
        private void Update()
        {
            Vector3 positionDelta = _parentTransform.position - _lastParentPosition;
            Quaternion deltaRotation = _parentTransform.rotation * Quaternion.Inverse(_lastParentRotation);
            
            // A parent move longer than teleportThreshold in one frame drops the offset, so the
            // child takes the parent's rotation at once.
            if (positionDelta.magnitude > teleportThreshold)
            {
                _visualRotationOffset = Quaternion.identity;           
            }
            else
            {
                // Multiplying by the inverse turn cancels it: a 90-degree parent yaw leaves the
                // child with a -90-degree local offset, so the child's world rotation does not
                // change before easing starts.
                _visualRotationOffset = Quaternion.Inverse(deltaRotation) * _visualRotationOffset;
            }
            
            // With rotationSmoothSpeed 15 at 60 fps, t is 0.25, so each frame removes about a
            // quarter of the remaining offset.
            _visualRotationOffset = Quaternion.Slerp(
                _visualRotationOffset,
                Quaternion.identity,
                Time.deltaTime * rotationSmoothSpeed
            );
            
            transform.localRotation = _visualRotationOffset;
            
            _lastParentRotation = _parentTransform.rotation;
            _lastParentPosition = _parentTransform.position;
        }
    }
}
