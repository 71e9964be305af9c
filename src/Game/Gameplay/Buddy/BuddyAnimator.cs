/*
 * Drives the Animator's Speed parameter from how far this transform moved since the previous
 * frame, skipped while rootObject has a parent. StopAnimation zeroes Speed and stores the current
 * position, so the next measured frame starts from there.
 */
using UnityEngine;

namespace Elbevo.Game.Gameplay.Buddy
{
    public class BuddyAnimator : MonoBehaviour
    {
        [SerializeField] private float animationSpeed = 1.5f;
        [SerializeField] private Animator animator;
        [SerializeField] private GameObject rootObject;
        private static readonly int s_speed = Animator.StringToHash("Speed");
        
        private Vector3 _lastPosition;

        private void OnValidate()
        {
            if(!animator)
                animator = GetComponent<Animator>();
        }

        public void StopAnimation()
        {
            _lastPosition = transform.position;
            animator.SetFloat(s_speed,0);
        }
        
        
        public void LateUpdate()
        {
            if(!rootObject || !rootObject.transform.parent)
            {
                var currentPosition = transform.position;
                var distance = Vector3.Distance(_lastPosition, currentPosition);
                // Example: moving 0.1 units in a 0.02 s frame with animationSpeed 1.5 gives (0.1 /
                // 10) * 1.5 / 0.02 = 0.75.
                var speed = (distance / 10) * animationSpeed / Time.deltaTime;
                animator.SetFloat(s_speed,speed);
                _lastPosition = currentPosition;
            }
        }
    }
}
