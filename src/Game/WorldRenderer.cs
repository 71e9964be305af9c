/*
 * Mirrors a simulated World into Unity objects held by ObjectPool. ApplyWorld takes the live part
 * of each entity array and reconciles it with the matching pool. Entities with a nonzero _id are
 * tracked by id, while entities with _id 0 are locally predicted and tracked by _predictionId. In
 * each group, missing objects are allocated and initialised, present ones receive SetState, and
 * leftover objects are released. Shoot events are split by owner, so the local player's hit-scan
 * effects and other players' effects come from separate calls. ConfirmPredictions passes this
 * tick's own projectiles to the pool.
 */
using System.Collections.Generic;
using System.Linq;
using Elbevo.Core;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.RendererEvents;
using Elbevo.Game.Gameplay;
using Elbevo.Game.Gameplay.Buddy;
using UnityEngine;

namespace Elbevo.Game
{
    public class WorldRenderer : MonoBehaviour
    {
        [SerializeField] 
        private MapRenderer mapRenderer;


        public void Init(World world)
        {
            mapRenderer.DrawMap(world._heightMap);
        }

        public void ApplyWorld(World world)
        {
            // Only the first _baseCount entries are live, and Take drops the rest of the array
            // before reconciling; the other entity kinds below follow the same pattern.
            Manage(world._bases.Take(world._baseCount).ToList(), ObjectPool.Instance.BasePool);
            Manage(world._buddies.Take(world._buddyCount).ToList(), ObjectPool.Instance.BuddyPool);
            Manage(world._boxes.Take(world._boxCount).ToList(), ObjectPool.Instance.BoxPool);
            Manage(world._items.Take(world._itemCount).ToList(), ObjectPool.Instance.ItemPool);
            Manage(world._vehicles.Take(world._vehicleCount).ToList(), ObjectPool.Instance.VehiclePool);
            Manage(world._projectiles.Take(world._projectileCount).ToList(), ObjectPool.Instance.ProjectilePool);

            ManageMap(world);
        }
        
        public void ExecuteOtherEvents(World world, int playerId)
        {
            // Shots owned by playerId are skipped here because ExecuteOwnEvents handles exactly
            // those, so calling both spawns one hit-scan object per event.
            world._rendererShootEvents.ForEach(n =>
            {
                if (n._ownerId == playerId)
                    return;

                var obj = ObjectPool.Instance.HitScanPool.AllocateFreeObject();
                obj.Init(n);
            });
        }
        
        public void ExecuteOwnEvents(World world, int playerId)
        {
            world._rendererShootEvents.ForEach(n =>
            {
                if (n._ownerId != playerId)
                    return;

                var obj = ObjectPool.Instance.HitScanPool.AllocateFreeObject();
                obj.Init(n);
            });
        }
        
        public void ConfirmPredictions(World world, int playerId)
        {
            // A projectile counts as this player's prediction for the current tick when its
            // prediction tick equals world._tick and playerId owns it.
            var predictedProjectiles = world._projectiles
                .Take(world._projectileCount)
                .ToList()
                .Where(n => 
                    n._predictionId._tick == world._tick && 
                    n._ownerId == playerId)
                .ToList();
            
            CheckConfirmations(predictedProjectiles, ObjectPool.Instance.ProjectilePool);
        }

        private static void CheckConfirmations<T, State>(List<State> predictedObject, ObjectPool<T, State> op)
            where T : MonoBehaviour, IPoolObject<State> where State : struct, IEntity
        {
            foreach (var p in predictedObject)
                op.TryConfirmPredictedObject(p);
        }

        private void ManageMap(World world)
        {
            mapRenderer.DrawMap(world._heightMap);
        }

        private static void Manage<T, State>(List<State> allObjs, ObjectPool<T, State> op)
            where T : MonoBehaviour, IPoolObject<State> where State : struct, IEntity
        {
            // Id 0 marks predicted entities, which are handled in the second half, so only ids
            // above 0 are matched by id here.
            var currentObjects = allObjs.Where(m => m._id > 0).ToList();
            var currentObjectIds = currentObjects.Select(m => m._id).ToList();
            
            // Example: world ids {1,2,3} and active pool ids {2,3,4} give active {2,3}, to enable
            // {1} and to disable {4}.
            var activeObjectIds = currentObjectIds.Intersect(op.GetAllActive().Select(m => m.Item1)).ToList();
            
            var idsToEnable = currentObjectIds.Except(activeObjectIds).ToList();
            var idsToDisable = op.GetAllActive().Select(m => m.Item1).Except(currentObjectIds).ToList();
            
            idsToEnable.ForEach(n =>
            {
                EnsureExists(n, op, out T obj);
                // A newly shown object gets its full state through Init, and later frames update
                // it through SetState.
                obj.Init(allObjs.Find(m => m._id == n));
            });
            
            activeObjectIds.ForEach(n =>
            {
                if (op.TryGetById(n, out var obj))
                {
                    var state = allObjs.Find(m => m._id == n);
                    obj?.SetState(state);
                }
            });
            
            idsToDisable.ForEach(n =>
            {
                EnsureDeleted(n, op);
            });
            
            // Predicted entities have no server id yet, so they are matched by _predictionId
            // through the pool's prediction-keyed lookups, using the same enable, update and
            // disable steps.
            var localObjects = allObjs.Where(m => m._id == 0).ToList();
            var localObjectIds = localObjects.Select(m => m._predictionId).ToList();
            
            var activeLocalObjectIds = localObjectIds.Intersect(op.GetAllLocalActive().Select(m => m.Item1)).ToList();
            
            var idsToEnableLocal = localObjectIds.Except(activeLocalObjectIds).ToList();
            var idsToDisableLocal = op.GetAllLocalActive().Select(m => m.Item1).Except(localObjectIds).ToList();
            
            idsToEnableLocal.ForEach(n =>
            {
                EnsureLocalExists(n, op, out T obj);
                obj.Init(allObjs.Find(m => m._predictionId == n));
            });
            
            activeLocalObjectIds.ForEach(n =>
            {
                if (op.TryGetByPredictionId(n, out var obj))
                {
                    var state = allObjs.Find(m => m._predictionId == n);
                    obj?.SetState(state);
                }
            });
            
            idsToDisableLocal.ForEach(n =>
            {
                EnsureLocalDeleted(n, op);
            });
        }

        /// <summary>
        /// Returns true only when an object with this id was active and has been released; an
        /// unknown id changes nothing.
        /// </summary>
        public static bool EnsureDeleted<T, State>(byte id, ObjectPool<T, State> op )
            where T : MonoBehaviour, IPoolObject<State> where State : struct, IEntity
        {
            if (op.TryGetById(id, out var createdObj))
            {
                op.Release(id);
                return true;
            }

            return false;
        }
        
        public static bool EnsureLocalDeleted<T, State>(Core.ECS.Types.PredictionId predictionId, ObjectPool<T, State> op )
            where T : MonoBehaviour, IPoolObject<State> where State : struct, IEntity
        {
            if (op.TryGetByPredictionId(predictionId, out var createdObj))
            {
                op.ReleasePredicted(predictionId);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns true only when a new object had to be allocated; either way createdObj holds the
        /// object for the id afterwards.
        /// </summary>
        public static bool EnsureExists<T, State>(byte id, ObjectPool<T, State> op, out T createdObj )
            where T : MonoBehaviour, IPoolObject<State> where State : struct, IEntity
        {
            if (!op.TryGetById(id, out createdObj))
            {
                createdObj = op.AllocateFreeObject(id);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Works like EnsureExists, but keys the object by prediction id and allocates it through
        /// AllocateFreePredictedObject.
        /// </summary>
        public static bool EnsureLocalExists<T, State>(Core.ECS.Types.PredictionId key, ObjectPool<T, State> op, out T createdObj )
            where T : MonoBehaviour, IPoolObject<State> where State : struct, IEntity
        {
            if (!op.TryGetByPredictionId(key, out createdObj))
            {
                createdObj = op.AllocateFreePredictedObject(key);
                return true;
            }

            return false;
        }
    }
}
