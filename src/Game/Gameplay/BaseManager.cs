/*
 * Shows one base from the world state as a pooled object: Init places it at the base's center
 * point on the ground plane and tints its surface with the match color for its id, while Reset
 * restores default transform values and hides it.
 */
using Elbevo.Core.ECS.Entities;
using UnityEngine;

namespace Elbevo.Game.Gameplay
{
    public class BaseManager : MonoBehaviour, IPoolObject<BaseState>
    {
        [SerializeField] 
        private MeshRenderer surface;
        
        public void Reset()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            gameObject.SetActive(false);
        }

        public void Init(BaseState baseState)
        {
            transform.position = new Vector3(baseState._centerPoint._x, 0, baseState._centerPoint._y);
            // Base ids count from 1 here, so id 1 takes colors[0].
            var color = MatchData.Instance.colors[baseState._id - 1];
            surface.material.color = color;
        }
        
        public void SetState(BaseState baseState)
        {
        }
    }
}
