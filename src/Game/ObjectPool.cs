/*
 * Preallocates inactive scene objects for each kind of rendered entity and hands them out by
 * entity id or by prediction id. The ObjectPool component is a singleton that, on Awake,
 * instantiates the configured number of copies of each prefab into typed pools. Each generic pool
 * moves objects between a free queue, a map of confirmed objects keyed by byte entity id and a map
 * of locally predicted objects keyed by PredictionId. Allocation activates an object, and release
 * resets, deactivates and requeues it. The generic pool never creates objects, so the counts
 * filled in at Awake cap how many entities of a kind can be allocated at once.
 */
using System.Linq;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.RendererEvents;
using Elbevo.Core.ECS.Types;
using Elbevo.Game.Gameplay;
using Elbevo.Game.Gameplay.Buddy;
using UnityEngine;

namespace Elbevo.Game
{
    public class ObjectPool : MonoBehaviour
    {
        [SerializeField] private int numBoxes = 100;
        [SerializeField] private int numBuddies = 16;
        [SerializeField] private int numItems = 50;
        [SerializeField] private int numProjectiles = 20;
        [SerializeField] private int numHitScans = 64;
        [SerializeField] private int numVehicles = 16;
        /// <summary>
        /// Sets how many base instances BasePool gets, one per player slot.
        /// </summary>
        [SerializeField] private int maxPlayers = 4;
        [SerializeField] private BoxScript boxScript;
        [SerializeField] private BuddyController buddyController;
        [SerializeField] private Item itemPrefab;
        [SerializeField] private ProjectileScript projectile;
        [SerializeField] private HitScanScript hitScan;
        [SerializeField] private VehicleScript vehicle;
        [SerializeField] private BaseManager baseManager;
        
        public ObjectPool<BuddyController, BuddyState> BuddyPool { get; set; } = new();
        public ObjectPool<BoxScript, BoxState> BoxPool { get; set; } = new();
        public ObjectPool<BaseManager, BaseState> BasePool { get; set; } = new();
        public ObjectPool<Item, ItemState> ItemPool { get; set; } = new();
        public ObjectPool<ProjectileScript, ProjectileState> ProjectilePool { get; set; } = new();
        public EventPool<HitScanScript, RendererShootEvent> HitScanPool { get; set; } = new();
        public ObjectPool<VehicleScript, VehicleState> VehiclePool { get; set; } = new();

        public static ObjectPool Instance;
        
        public void Awake()
        {
            // A duplicate component destroys its own GameObject before touching any pool, so the
            // existing instance keeps its objects.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            
            Instance = this;
            
            // Runs before filling so every pool starts empty.
            Cleanup();

            for (int i = 0; i < maxPlayers; i++)
            {
                var playerBase = Instantiate(baseManager);
                BasePool.Register(playerBase);
            }
            
            for (int i = 0; i < numBuddies; i++)
            {
                var buddy = Instantiate(buddyController);
                BuddyPool.Register(buddy);
            }

            for (int i = 0; i < numBoxes; i++)
            {
                var box = Instantiate(boxScript);
                BoxPool.Register(box);
            }
            
            for (int i = 0; i < numItems; i++)
            {
                var item = Instantiate(itemPrefab);
                ItemPool.Register(item);
            }

            for (int i = 0; i < numProjectiles; i++)
            {
                var proj = Instantiate(projectile);
                ProjectilePool.Register(proj);
            }

            for (int i = 0; i < numHitScans; i++)
            {
                var hScan = Instantiate(hitScan);
                HitScanPool.Register(hScan);
            }

            for (int i = 0; i < numVehicles; i++)
            {
                var veh = Instantiate(vehicle);
                VehiclePool.Register(veh);
            }
        }

        public void Cleanup()
        {
            BuddyPool.Clear();
            BoxPool.Clear();
            BasePool.Clear();
            ItemPool.Clear();
            ProjectilePool.Clear();
            HitScanPool.Clear();
            VehiclePool.Clear();
        }
        private void OnDestroy()
        {
            Cleanup();
        }
    }

    /// <summary>
    /// Entity ids are bytes, so at most 256 confirmed objects per pool can be keyed.
    /// </summary>
    public class ObjectPool<T, State> where T : MonoBehaviour, IPoolObject<State> where State : IEntity
    {
        private readonly System.Collections.Generic.Dictionary<byte, T> _entityObjects = new();
        private readonly System.Collections.Generic.Queue<T> _freeObjects = new();
        private readonly System.Collections.Generic.Dictionary<PredictionId, T> _predictedObjects = new();
        public void Clear()
        {
            _entityObjects.Clear();
            _freeObjects.Clear();
        }
        public void Register(T obj)
        {
            obj.gameObject.SetActive(false);
            _freeObjects.Enqueue(obj);
        }
        /// <summary>
        /// Moves the object allocated for state._predictionId into the confirmed map under
        /// state._id. Throws KeyNotFoundException if nothing was predicted for that key, and
        /// ArgumentException if the id is already taken. TryConfirmPredictedObject checks only the
        /// first case.
        /// </summary>
        public void ConfirmPredictedObject(State state)
        {
            var objectToConfirm = _predictedObjects[state._predictionId];
            _predictedObjects.Remove(state._predictionId);
            _entityObjects.Add(state._id, objectToConfirm);
        }
        public void TryConfirmPredictedObject(State state)
        {
            if (!_predictedObjects.ContainsKey(state._predictionId)) return;
            ConfirmPredictedObject(state);
        }
        /// <summary>
        /// Throws KeyNotFoundException for an unknown id; use TryGetById when the entity may have
        /// no object.
        /// </summary>
        public T GetById(byte id)
        {
            return _entityObjects[id];
        }

        public bool TryGetById(byte id, out T obj)
        {
            return _entityObjects.TryGetValue(id, out obj);
        }
        /// <summary>
        /// Peek and both Allocate methods throw InvalidOperationException once every object is in
        /// use.
        /// </summary>
        public T PeekFreeObject()
        {
            return _freeObjects.Peek();
        }
        public T AllocateFreePredictedObject(PredictionId key)
        {
            var freeObj = _freeObjects.Dequeue();
            freeObj.gameObject.SetActive(true);
            // Assignment, not Add: reusing a prediction key or an id replaces the map entry
            // instead of throwing.
            _predictedObjects[key] = freeObj;
            return freeObj;
        }
        public bool TryGetByPredictionId(PredictionId key, out T result)
        {
            return _predictedObjects.TryGetValue(key, out result);
        }
        /// <summary>
        /// For entities whose id is already known, skipping the predicted stage.
        /// </summary>
        public T AllocateFreeObject(byte id)
        {
            var freeObj = _freeObjects.Dequeue();
            freeObj.gameObject.SetActive(true);
            _entityObjects[id] = freeObj;
            return freeObj;
        }
        public void Release(byte id)
        {
            var obj = _entityObjects[id];
            // Reset runs before deactivation and requeueing, so the next allocation gets a reset
            // object; the id or key is then free for reuse.
            obj.Reset();
            obj.gameObject.SetActive(false);
            _freeObjects.Enqueue(obj);
            _entityObjects.Remove(id);
        }

        public void ReleasePredicted(PredictionId key)
        {
            var obj = _predictedObjects[key];
            obj.Reset();
            obj.gameObject.SetActive(false);
            _freeObjects.Enqueue(obj);
            _predictedObjects.Remove(key);
        }
        
        /// <summary>
        /// Returns a copied list, so callers can Release entries while iterating over it.
        /// </summary>
        public System.Collections.Generic.List<(byte id, T obj)> GetAllActive()
        {
            return _entityObjects.Select(m => (m.Key, m.Value)).ToList();
        }
        
        public System.Collections.Generic.List<(PredictionId id, T obj)> GetAllLocalActive()
        {
            return _predictedObjects.Select(m => (m.Key, m.Value)).ToList();
        }
    }
}
