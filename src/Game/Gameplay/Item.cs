/*
 * Pooled view of an item that follows ItemState positions. Init places it without turning
 * smoothing on; the first SetState turns smoothing on. Reset hides it, restores the default
 * transform and visual scale, and turns smoothing back off for the next Init.
 */
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events;
using Elbevo.Core.ECS.Types;
using Elbevo.Game.Gameplay.Buddy;
using Elbevo.Game.Utils;
using UnityEngine;

namespace Elbevo.Game.Gameplay
{
    public class Item : MonoBehaviour, IPoolObject<ItemState>
    {
        [SerializeField] private PositionSmoother visualObject;
        public void SetState(ItemState state)
        {
            transform.position = state._position.FromVec3();
            // Switched only when off, so repeated snapshots do not call SetSmoothPosition again.
            if(!visualObject.IsSmoothingPosition)
                visualObject.SetSmoothPosition(true);
        }

        public void Reset()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            visualObject.transform.localScale = Vector3.one;
            transform.SetParent(null);
            gameObject.SetActive(false);
            VisualObject.SetSmoothPosition(false);
        }

        public void Init(ItemState state)
        {
            
            transform.position = state._position.FromVec3();
        }

        public PositionSmoother VisualObject => visualObject;
    }
}
