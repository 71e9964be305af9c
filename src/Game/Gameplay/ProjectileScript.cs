/*
 * Pooled view of a rocket or grenade projectile. Init places it and shows the model for its type,
 * and SetState follows the state position. Reset spawns the explosion prefab where the projectile
 * last stood, then hides it and both models for reuse.
 */
using System;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events;
using Elbevo.Core.ECS.Types;
using Elbevo.Game.Gameplay.Buddy;
using Elbevo.Game.Utils;
using UnityEngine;

namespace Elbevo.Game.Gameplay
{
    public class ProjectileScript : MonoBehaviour, IPoolObject<ProjectileState>
    {
        [SerializeField] private PositionSmoother visualObject;
        [SerializeField] private GameObject rocket;
        [SerializeField] private GameObject granade;
        [SerializeField] public GameObject explosion;
        
        public PositionSmoother VisualObject => visualObject;

        public void Init(ProjectileState state)
        {
            transform.position = state._position.FromVec3();
            switch (state._projectileType)
            {
                case ProjectileType.Granade:
                    granade.SetActive(true);
                    break;
                case ProjectileType.Rocket:
                    rocket.SetActive(true);
                    break;
                default:
                    // Any projectile type other than grenade or rocket throws here, after the
                    // position has already been set.
                    throw new ArgumentOutOfRangeException();
            }

        }

        public void SetState(ProjectileState state)
        {
            transform.position = state._position.FromVec3();
            
        }

        public void Reset()
        {
            // Runs before the transform is zeroed, so the explosion appears at the projectile's
            // last position; the spawned object is not parented or kept here.
            Instantiate(explosion, transform.position, Quaternion.identity);
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            visualObject.transform.localScale = Vector3.one;
            transform.SetParent(null);
            gameObject.SetActive(false);
            // Hiding both models lets the next Init show only the one for its type.
            rocket.SetActive(false);
            granade.SetActive(false);
        }
    }
}
