using UnityEngine;

namespace Elbevo.Game.Utils
{

    /// <summary>
    /// Keeps the visual-child in-place relative to the parent while the parent moves around.
    /// </summary>
    public class PositionSmoother : MonoBehaviour
    {
        [SerializeField]
        private float positionSmoothSpeed = 15f;
        
        [SerializeField]
        private float teleportThreshold = 5f;

        private Transform _parentTransform;
        private Vector3 _lastParentPosition;

        private Vector3 _visualPositionOffset;
        public bool IsSmoothingPosition { get; private set; }

        /// <summary>
        /// Turning smoothing off snaps the child onto the parent. Either way the last parent
        /// position is resynced so re-enabling does not see a stale jump.
        /// </summary>
        public void SetSmoothPosition(bool value)
        {
            IsSmoothingPosition = value;

            if (!IsSmoothingPosition)
            {
                _visualPositionOffset = Vector3.zero;
                transform.localPosition = Vector3.zero;
            }

            _lastParentPosition = _parentTransform.position;
        }
        
        private void Awake()
        {
            _parentTransform = transform.parent;
        }
        private void Update()
        {
            if(!IsSmoothingPosition)
                return;
            
            Vector3 delta = _parentTransform.position - _lastParentPosition;
        
            // A jump larger than the threshold counts as a teleport and is not smoothed.
            if (delta.magnitude > teleportThreshold)
            {
                _visualPositionOffset = Vector3.zero;
            }
            else
            {
                // The child is held back by the parent's movement, then decays toward zero; with
                // speed 15 at 60 fps, 25% of the lag is removed each frame.
                _visualPositionOffset -= delta;
            }
            _visualPositionOffset = Vector3.Lerp(_visualPositionOffset, Vector3.zero, Time.deltaTime * positionSmoothSpeed);
            // The offset is kept in world space and converted to the parent's local space so
            // parent rotation does not skew it.
            transform.localPosition = _parentTransform.InverseTransformDirection(_visualPositionOffset);

            _lastParentPosition = _parentTransform.position;
        }
    }
}
