/*
 * Pooled view of a box that mirrors the BoxState snapshots it receives. Init places it, and each
 * SetState rescales it per axis, starts or stops a flip through BoxRotator from its airborne and
 * grounded flags, and either parents it to its carrying buddy's visual or leaves it free at the
 * state position. Reset returns it to a detached, hidden default for reuse.
 */
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events;
using Elbevo.Game.Gameplay.Buddy;
using Elbevo.Game.Utils;
using UnityEngine;

namespace Elbevo.Game.Gameplay
{
    public class BoxScript : MonoBehaviour, IPoolObject<BoxState>
    {

        [SerializeField] private PositionSmoother visualObject;
        [SerializeField] private BoxRotator boxRotator;
        [SerializeField] private AudioClip boxDestroySound;
        public void Reset()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            transform.SetParent(null);
            gameObject.SetActive(false);
            VisualObject.SetSmoothPosition(false);
        }

        public void Init(BoxState state)
        {
            boxDestroySound.LoadAudioData();
            transform.position = state._position.FromVec3();

        }

        public void SetState(BoxState state)
        {
            var buddyId = state._buddyId;
            // Each true size flag doubles that axis, e.g. only _sizeY true gives a scale of (1, 2,
            // 1).
            transform.localScale = new Vector3(state._sizeX ? 2 : 1, state._sizeY ? 2 : 1, state._sizeZ ? 2 : 1);
            // A flip starts only while rising with positive Y velocity off the ground and not
            // already rotating; landing stops it.
            if(!boxRotator.IsRotating && !state._isGrounded && state._linearVelocity.Y > 0)
            {
                boxRotator.Rotate(180, 360);
            }
            if(boxRotator.IsRotating && state._isGrounded)
            {
                boxRotator.StopRotation(true);
            }
            // Parenting to a buddy happens once, while the box is still unparented; later
            // snapshots with the same buddy fall through the else branch without changes and leave
            // the box riding at its held offset.
            if (buddyId != 0 && !transform.parent)
            {
                var buddy = ObjectPool.Instance.BuddyPool.GetById(buddyId);
                if (buddy && transform.parent != buddy.transform)
                {
                    transform.SetParent(buddy.VisualObject.transform,false);
                    // Held offset above and in front of the buddy's visual, in that visual's local
                    // space.
                    transform.localPosition = new Vector3(0, 1.5f,1f);
                    transform.localRotation = Quaternion.identity;
                    VisualObject.SetSmoothPosition(false);
                }
                
            }
            else
            {
                if (buddyId == 0 && transform.parent)
                {
                    // Keeps the world position while detaching; the check below then snaps the box
                    // to the state position.
                    transform.SetParent(null,true);
                    transform.localRotation = Quaternion.identity;
                }
                if (!transform.parent)
                {
                    transform.position = state._position.FromVec3();
                }
                
            }
        }

        public PositionSmoother VisualObject => visualObject;
        public BoxRotator BoxRotator => boxRotator;
    }
}
