/*
 * Pooled shot trail spawned from a RendererShootEvent. Init aims it along the shot direction at
 * the origin and records the length, then each Update pushes it forward at moveSpeed until it
 * reaches that length. After about 0.1 seconds alive it releases itself to the HitScanPool, and
 * Reset zeroes the timer and start point for reuse. SetState does nothing, so later event state is
 * ignored.
 */
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events;
using Elbevo.Core.ECS.RendererEvents;
using Elbevo.Core.ECS.Types;
using Elbevo.Game.Gameplay.Buddy;
using Elbevo.Game.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Elbevo.Game.Gameplay
{
    public class HitScanScript : MonoBehaviour, IEventObject<RendererShootEvent>
    {
        [SerializeField] private float moveSpeed = 100f;
        private RendererShootEvent _rendererShootEvent;
        private float _maxLength;
        private Vector3 _startPos;

        private float _timeAlive;
        private void Update()
        {
            // Compares squared distances, avoiding a square root; once the trail is at or beyond
            // the length it stays where it is.
            if (Vector3.SqrMagnitude(transform.position - _startPos) < _maxLength * _maxLength)
            {
                var moveDistance = moveSpeed * Time.deltaTime;
                float currentDistance = Vector3.Distance(transform.position, _startPos);
                float newDistance = currentDistance + moveDistance;
                // Clamps the last step: with length 10, at 9.5 and a step of about 1.67 (100
                // units/s over 1/60 s), newDistance 11.17 minus excess 1.17 puts it at exactly 10.
                if (newDistance > _maxLength)
                {
                    float excess = newDistance - _maxLength;
                    transform.position = _startPos + transform.forward * (newDistance - excess);
                }
                else
                {
                    transform.position = _startPos + transform.forward * newDistance;
                }
            }
            // The check runs before the increment, so release happens on the first frame after
            // more than 0.1 s has accumulated, and that frame's movement above still applies.
            if(_timeAlive > 0.1f)
            {
                ObjectPool.Instance.HitScanPool.Release(this);
            }
            _timeAlive += Time.deltaTime;
        }

        public void Reset()
        {
            _timeAlive = 0;
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            transform.SetParent(null);
            gameObject.SetActive(false);
            _startPos = Vector3.zero;
        }

        public void SetState(RendererShootEvent state)
        {
            
        }

        public void Init(RendererShootEvent evt)
        {
            transform.rotation = Quaternion.LookRotation(evt._direction.FromVec3());
            transform.position = evt._origin.FromVec3();
            _maxLength = evt._length;
            _startPos = evt._origin.FromVec3();

        }
    }
}
