/*
 * Pooled view of a buddy that applies each BuddyState snapshot. It copies the AI fields into
 * private mirrors and logs whichever of five of them changed, then either places the buddy in the
 * world or attaches it to its vehicle. It also shows the held weapon with its rig and exposes the
 * box-in-range id, ammo and health. Init positions and tints it from its base's colour, and Reset
 * hides it and whitens the body; position smoothing is on while on foot and off while riding.
 */
using System.Collections.Generic;
using Elbevo.Core.ECS.Ai;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events;
using Elbevo.Core.ECS.Types;
using Elbevo.Game.Utils;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Elbevo.Game.Gameplay.Buddy
{
    public class BuddyController : MonoBehaviour, IPoolObject<BuddyState>
    {
        [SerializeField] private PositionSmoother visualObject;
        [SerializeField] private BuddyAnimator buddyAnimator;
        [SerializeField] private List<SkinnedMeshRenderer> bodyParts;
        [SerializeField] private GameObject granade;
        [SerializeField] private GameObject bazooka;
        [SerializeField] private GameObject pistole;
        [SerializeField] private Rig bazookaRig;
        [SerializeField] private Rig pistoleRig;


        public PositionSmoother VisualObject => visualObject;
        public int BoxInRangeId { get; set; }
        public int Health { get; set; }
        public int Ammo { get; set; }

        public void Reset()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            gameObject.SetActive(false);
            // White is restored so a reused instance does not keep the previous buddy's colour
            // until Init tints it again.
            SetColor(Color.white);
        }

        public void Init(BuddyState buddyState)
        {
            
            transform.position = buddyState._position.FromVec3();
            // _yaw is in radians and becomes a Y-axis angle in degrees.
            transform.rotation = Quaternion.Euler(0, buddyState._yaw * Mathf.Rad2Deg,0);
            // _baseId is used as 1-based: base 1 takes colors[0]. A _baseId of 0, or one beyond
            // the list length, throws.
            var myColor = MatchData.Instance.colors[buddyState._baseId - 1];
            // Assigning through .material gives each renderer its own material instance, so the
            // tint affects only this buddy.
            bodyParts.ForEach(x => x.material.color = myColor);
        }

        public void SetColor(Color color)
        {
            bodyParts.ForEach(x => x.material.color = color);
        }

        /// <summary>
        /// Hides every weapon model and zeroes both rig weights; the grenade has no rig, so only
        /// the pistol and bazooka poses are involved.
        /// </summary>
        private void SetAllWeaponsFalse()
        {
            bazooka.SetActive(false);
            pistole.SetActive(false);
            granade.SetActive(false);
            bazookaRig.weight = 0;
            pistoleRig.weight = 0;
        }

        /// <summary>
        /// Mirrors of the last applied AI state. SetState compares five of them with the incoming
        /// values before overwriting all of them.
        /// </summary>
        private BaseMoveStep _baseStep;
        private BuildStep _buildStep;
        private int _boxInRangeId;
        private int _targetBoxId;
        private System.Numerics.Vector2 _look;
        private System.Numerics.Vector2 _placementSpot;
        private System.Numerics.Vector2 _targetNode;
        private float _buildStepTimer;
        private float _combatTimer;
        private bool _playerInAggroRange;
        private CombatState _combatState;
        public void SetState(BuddyState buddyState)
        {
            
            // These comparisons must run before the copies below; afterwards every mirror equals
            // the new state and nothing would be logged.
            if(!buddyState._buddyAi._baseStep.Equals(_baseStep))
                Debug.Log($"Buddy {buddyState._id} changed state from {_baseStep} to {buddyState._buddyAi._baseStep}"); 
            if(!buddyState._buddyAi._buildStep.Equals(_buildStep))
                Debug.Log($"Buddy {buddyState._id} changed build step from {_buildStep} to {buddyState._buddyAi._buildStep}"); 
            if(!buddyState._boxInRangeId.Equals(_boxInRangeId))
                Debug.Log($"Buddy {buddyState._id} changed _boxInRangeId from {_boxInRangeId} to {buddyState._boxInRangeId}"); 
            if(!buddyState._buddyAi._targetBoxId.Equals(_targetBoxId))
                Debug.Log($"Buddy {buddyState._id} changed _targetBoxId from {_targetBoxId} to {buddyState._buddyAi._targetBoxId}"); 
            if(buddyState._buddyAi._placementSpot != _placementSpot)
                Debug.Log($"Buddy {buddyState._id} changed _placementSpot from {_placementSpot} to {buddyState._buddyAi._placementSpot}"); 

            _baseStep = buddyState._buddyAi._baseStep;
            _buildStep = buddyState._buddyAi._buildStep;
            _boxInRangeId = buddyState._boxInRangeId;
            _targetBoxId = buddyState._buddyAi._targetBoxId;
            _look = buddyState._buddyAi._look;
            _placementSpot = buddyState._buddyAi._placementSpot;
            _targetNode = buddyState._buddyAi._targetNode;
            _buildStepTimer = buddyState._buddyAi._buildStepTimer;
            _combatTimer = buddyState._buddyAi._combatTimer;
            _playerInAggroRange = buddyState._buddyAi._playerInAggroRange;
            _combatState = buddyState._buddyAi._combatState;
            
            // A vehicle id of 0 means on foot: any parent is dropped and the server position and
            // yaw are applied directly each snapshot.
            if (buddyState._vehicleId == 0)
            {
                if (transform.parent)
                    transform.SetParent(null);
                transform.position = buddyState._position.FromVec3();
                transform.rotation = Quaternion.Euler(0, buddyState._yaw * Mathf.Rad2Deg,0);
            }
            else
            {
                // Attaching happens once at the vehicle's attach point, also when the buddy is still
                // under another one's. While riding, server position and yaw are not applied and
                // walking animation is stopped.
                var vehicle = ObjectPool.Instance.VehiclePool.GetById(buddyState._vehicleId);
                if (transform.parent != vehicle.VisualObject.BuddyAttachPoint.transform)
                {
                    transform.SetParent(vehicle.VisualObject.BuddyAttachPoint.transform);
                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.identity;
                    // Zeroes the walk speed and stores the current position as the reference for
                    // later speed measurements.
                    buddyAnimator.StopAnimation();
                }
            }

            // Each weapon branch runs only while its model is not active in the hierarchy, so a
            // switch is applied once per weapon change rather than on every snapshot.
            if (buddyState._weaponType == WeaponType.Pistol && !pistole.gameObject.activeInHierarchy)
            {
                SetAllWeaponsFalse();
                pistole.SetActive(true);
                pistoleRig.weight = 1;
            }

            if (buddyState._weaponType == WeaponType.Bazooka && !bazooka.gameObject.activeInHierarchy)
            {
                SetAllWeaponsFalse();
                bazooka.SetActive(true);
                bazookaRig.weight = 1;
            }

            if (buddyState._weaponType == WeaponType.Granade && !granade.gameObject.activeInHierarchy)
            {
                SetAllWeaponsFalse();
                // The grenade has no rig, so both rig weights stay at the zero that
                // SetAllWeaponsFalse set.
                granade.SetActive(true);
            }

            // With no weapon, all models are hidden and both rigs zeroed, but only while at least
            // one model is still shown.
            if (buddyState._weaponType == WeaponType.None && 
                (bazooka.gameObject.activeInHierarchy || pistole.gameObject.activeInHierarchy || granade.gameObject.activeInHierarchy))
            {
                bazooka.gameObject.SetActive(false);
                pistole.gameObject.SetActive(false);
                granade.gameObject.SetActive(false);
                bazookaRig.weight = 0;
                pistoleRig.weight = 0;
            }
            
            BoxInRangeId = buddyState._boxInRangeId;
            Ammo = buddyState._ammo;
            Health = buddyState._health;
            // Smoothing is switched on only while on foot and off while attached to a vehicle;
            // each check acts only when the current setting differs.
            if(!visualObject.IsSmoothingPosition && buddyState._vehicleId == 0)
                visualObject.SetSmoothPosition(true);
            if(visualObject.IsSmoothingPosition && buddyState._vehicleId != 0)
                visualObject.SetSmoothPosition(false);
            // A crushed buddy is flattened on its visual only, to 1.35 wide and 0.3 tall, while
            // the root transform keeps unit scale.
            visualObject.transform.localScale = buddyState._isCrushed ? new Vector3(1.35f,0.3f,1.35f) : Vector3.one;
        }
    }
}
