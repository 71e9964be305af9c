// Stand-in for the maker's shared game core (Elbevo.Core): the ECS world, fixed-size entity arrays
// (only the first *Count entries are live), the height map and the tick's events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Elbevo.Core.ECS.Events;
using Elbevo.Core.ECS.MathTypes;
using Elbevo.Core.ECS.RendererEvents;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking.Types.Game;

namespace Elbevo.Core.ECS.Entities
{
    /// <summary>Where boxes appear on the map, every _interval ticks (_countdown runs down).</summary>
    public struct BoxSpawner
    {
        public Vec2 _position;
        public int _interval;
        public int _countdown;
    }

    public struct WorldParams
    {
        public int _width;
        public int _height;
        public int _maxBuddiesPerPlayer;
        public int _maxBoxes;
        public int _maxItems;
        public int _maxProjectiles;
        public int _maxVehicles;
        /// <summary>One base centre per player; its length is the player count.</summary>
        public Vec2[] _playerBasePositions;
        public byte _startBuddies;
        public BoxSpawner _boxSpawner;
    }

    public class World
    {
        /// <summary>Build slots per base (BaseState._slots).</summary>
        private const int BaseSlots = 4;

        public int _tick;
        public int _width;
        public int _height;
        /// <summary>Ground height per grid point, [x, z].</summary>
        public byte[,] _heightMap;
        public BoxSpawner _boxSpawner;

        public BaseState[] _bases;
        public int _baseCount;
        public BuddyState[] _buddies;
        public int _buddyCount;
        public BoxState[] _boxes;
        public int _boxCount;
        public ItemState[] _items;
        public int _itemCount;
        public VehicleState[] _vehicles;
        public int _vehicleCount;
        public ProjectileState[] _projectiles;
        public int _projectileCount;

        public List<SpawnEvent> _spawnEvents = new();
        public List<DespawnEvent> _despawnEvents = new();
        public List<RendererShootEvent> _rendererShootEvents = new();

        private Queue<byte> _freeIds = new();

        /// <summary>
        /// Makes base i with id i + 1 (the player id) at _playerBasePositions[i], each with
        /// _startBuddies buddies beside its centre. Ids above the player count are free.
        /// </summary>
        public World(WorldParams p)
        {
            var players = p._playerBasePositions?.Length ?? 0;
            _width = p._width;
            _height = p._height;
            _heightMap = new byte[Math.Max(p._width, 1), Math.Max(p._height, 1)];
            _boxSpawner = p._boxSpawner;
            _bases = new BaseState[players];
            _buddies = new BuddyState[players * p._maxBuddiesPerPlayer];
            _boxes = new BoxState[p._maxBoxes];
            _items = new ItemState[p._maxItems];
            _vehicles = new VehicleState[p._maxVehicles];
            _projectiles = new ProjectileState[p._maxProjectiles];
            for (var id = players + 1; id <= byte.MaxValue; id++)
                _freeIds.Enqueue((byte)id);

            var startBuddies = Math.Min(p._startBuddies, p._maxBuddiesPerPlayer);
            for (var i = 0; i < players; i++)
            {
                var centre = p._playerBasePositions[i];
                var baseId = (byte)(i + 1);
                _bases[_baseCount++] = new BaseState
                {
                    _id = baseId,
                    _centerPoint = centre,
                    _buddyIds = new byte[p._maxBuddiesPerPlayer],
                    _slots = new byte[BaseSlots],
                    _activeBuddyIndex = -1
                };
                for (var b = 0; b < startBuddies; b++)
                {
                    var x = centre._x + (b - (startBuddies - 1) / 2f) * 1.5f;
                    SpawnBuddy(GetFreeId(), baseId, new Vector3(x, 0, centre._y), false);
                }
            }
        }

        /// <summary>Takes the next free id (never 0); throws when all 255 are in use.</summary>
        public byte GetFreeId()
        {
            if (_freeIds.Count == 0) throw new InvalidOperationException("No free entity id left.");
            return _freeIds.Dequeue();
        }

        public void ReturnFreeId(byte id)
        {
            if (id != 0 && !_freeIds.Contains(id)) _freeIds.Enqueue(id);
        }

        /// <summary>Adds the buddy to its base's first empty squad slot (active if none was).</summary>
        public void SpawnBuddy(byte id, byte playerId, Vector3 position, bool isSuperBuddy)
        {
            if (!Add(_buddies, ref _buddyCount, new BuddyState
                {
                    _id = id, _baseId = playerId, _position = position, _health = isSuperBuddy ? 200 : 100
                }))
                return;
            var b = IndexOf(_bases, _baseCount, playerId);
            if (b < 0) return;
            var slot = Array.IndexOf(_bases[b]._buddyIds, (byte)0);
            if (slot < 0) return;
            _bases[b]._buddyIds[slot] = id;
            if (_bases[b]._activeBuddyIndex == -1) _bases[b]._activeBuddyIndex = slot;
        }

        public void SpawnBox(byte id, Vector3 position) =>
            Add(_boxes, ref _boxCount, new BoxState { _id = id, _position = position });

        public void SpawnItem(byte id, Vector3 position, ItemType type) =>
            Add(_items, ref _itemCount, new ItemState { _id = id, _position = position, _itemType = type });

        public void SpawnVehicle(byte id, Vector3 position, VehicleType type) =>
            Add(_vehicles, ref _vehicleCount, new VehicleState { _id = id, _position = position, _vehicleType = type });

        /// <summary>The owner is the prediction id's owner.</summary>
        public void SpawnProjectile(byte id, Vector3 position, Vector3 linearVelocity, ProjectileType type,
            PredictionId predictionId) =>
            Add(_projectiles, ref _projectileCount, new ProjectileState
            {
                _id = id, _position = position, _linearVelocity = linearVelocity, _projectileType = type,
                _predictionId = predictionId, _ownerId = predictionId._ownerId
            });

        /// <summary>
        /// Also empties its squad slot (the active index moves to the next occupied slot, or -1)
        /// and drops the box it carried.
        /// </summary>
        public void DespawnBuddy(byte id)
        {
            if (!GetBuddyById(id, out var buddy)) return;
            Remove(_buddies, ref _buddyCount, id);
            for (var i = 0; i < _boxCount; i++)
                if (_boxes[i]._buddyId == id) _boxes[i]._buddyId = 0;
            var b = IndexOf(_bases, _baseCount, buddy._baseId);
            if (b < 0) return;
            var ids = _bases[b]._buddyIds;
            var slot = Array.IndexOf(ids, id);
            if (slot < 0) return;
            ids[slot] = 0;
            if (_bases[b]._activeBuddyIndex != slot) return;
            _bases[b]._activeBuddyIndex = -1;
            for (var k = 1; k < ids.Length; k++)
                if (ids[(slot + k) % ids.Length] != 0)
                {
                    _bases[b]._activeBuddyIndex = (slot + k) % ids.Length;
                    break;
                }
        }

        public void DespawnBox(byte id) => Remove(_boxes, ref _boxCount, id);
        public void DespawnItem(byte id) => Remove(_items, ref _itemCount, id);
        public void DespawnProjectile(byte id) => Remove(_projectiles, ref _projectileCount, id);

        /// <summary>Riders are set on foot.</summary>
        public void DespawnVehicle(byte id)
        {
            Remove(_vehicles, ref _vehicleCount, id);
            for (var i = 0; i < _buddyCount; i++)
                if (_buddies[i]._vehicleId == id) _buddies[i]._vehicleId = 0;
        }

        public bool GetBaseById(byte id, out BaseState state) => Find(_bases, _baseCount, id, out state);
        public bool GetBuddyById(byte id, out BuddyState state) => Find(_buddies, _buddyCount, id, out state);
        public bool GetBoxById(byte id, out BoxState state) => Find(_boxes, _boxCount, id, out state);
        public bool GetVehicleById(byte id, out VehicleState state) => Find(_vehicles, _vehicleCount, id, out state);

        /// <summary>Ground height at (x, z), bilinear between grid points; clamped to the map.</summary>
        public float GetMapHeight(float x, float z)
        {
            int w = _heightMap.GetLength(0), h = _heightMap.GetLength(1);
            x = Math.Clamp(x, 0, w - 1);
            z = Math.Clamp(z, 0, h - 1);
            int x0 = (int)x, z0 = (int)z, x1 = Math.Min(x0 + 1, w - 1), z1 = Math.Min(z0 + 1, h - 1);
            float fx = x - x0, fz = z - z0;
            var near = _heightMap[x0, z0] + (_heightMap[x1, z0] - _heightMap[x0, z0]) * fx;
            var far = _heightMap[x0, z1] + (_heightMap[x1, z1] - _heightMap[x0, z1]) * fx;
            return near + (far - near) * fz;
        }

        /// <summary>Deep copy at another tick, with empty event lists.</summary>
        public World Clone(int newTick)
        {
            var copy = (World)MemberwiseClone();
            copy._tick = newTick;
            copy._heightMap = (byte[,])_heightMap.Clone();
            copy._bases = _bases.Select(b => b.Copy()).ToArray();
            copy._buddies = (BuddyState[])_buddies.Clone();
            copy._boxes = (BoxState[])_boxes.Clone();
            copy._items = (ItemState[])_items.Clone();
            copy._vehicles = (VehicleState[])_vehicles.Clone();
            copy._projectiles = (ProjectileState[])_projectiles.Clone();
            copy._freeIds = new Queue<byte>(_freeIds);
            copy._spawnEvents = new List<SpawnEvent>();
            copy._despawnEvents = new List<DespawnEvent>();
            copy._rendererShootEvents = new List<RendererShootEvent>();
            return copy;
        }

        /// <summary>Writes the snapshot's entities, height map and shot events into this world.</summary>
        public void ApplyDeltaSnapshot(GameState state)
        {
            _baseCount = Fill(_bases, state.Bases);
            for (var i = 0; i < _baseCount; i++) _bases[i] = _bases[i].Copy();
            _buddyCount = Fill(_buddies, state.Buddies);
            _boxCount = Fill(_boxes, state.Boxes);
            _itemCount = Fill(_items, state.Items);
            _vehicleCount = Fill(_vehicles, state.Vehicles);
            _projectileCount = Fill(_projectiles, state.Projectiles);
            if (state.HeightMap != null) _heightMap = (byte[,])state.HeightMap.Clone();
            _rendererShootEvents = new List<RendererShootEvent>(state.RendererShootEvents ?? new());
        }

        /// <summary>
        /// Writes what the local player does not predict: other players' bases and buddies (which of
        /// the local ones exist is the server's call, their state stays predicted), boxes, items,
        /// vehicles, the height map and other players' projectiles (the local ones stay, and
        /// predicted ones the server knows get its id). Entities keep the server's order.
        /// </summary>
        public void ApplyUnpredicted(GameState state, byte localId)
        {
            Confirm(state.Projectiles, state.Projectiles?.Length ?? 0);
            _baseCount = Merge(_bases, _baseCount, state.Bases, b => b._id == localId, true);
            for (var i = 0; i < _baseCount; i++) _bases[i] = _bases[i].Copy();
            _buddyCount = Merge(_buddies, _buddyCount, state.Buddies, b => b._baseId == localId, true);
            _boxCount = Fill(_boxes, state.Boxes);
            _itemCount = Fill(_items, state.Items);
            _vehicleCount = Fill(_vehicles, state.Vehicles);
            _projectileCount = Merge(_projectiles, _projectileCount, state.Projectiles,
                p => p._ownerId == localId, false);
            if (state.HeightMap != null) _heightMap = (byte[,])state.HeightMap.Clone();
        }

        /// <summary>Predicted projectiles (id 0) take the id of the server's one with the same PredictionId.</summary>
        public void ConfirmPredictedSpawns(World server) => Confirm(server._projectiles, server._projectileCount);

        private void Confirm(ProjectileState[] server, int count)
        {
            for (var i = 0; i < _projectileCount; i++)
            {
                if (_projectiles[i]._id != 0) continue;
                for (var j = 0; j < count; j++)
                    if (server[j]._id != 0 && server[j]._predictionId == _projectiles[i]._predictionId)
                    {
                        _projectiles[i]._id = server[j]._id;
                        break;
                    }
            }
        }

        private static bool Add<T>(T[] array, ref int count, T state)
        {
            if (count >= array.Length) return false;
            array[count++] = state;
            return true;
        }

        private static int IndexOf<T>(T[] array, int count, byte id) where T : struct, IEntity
        {
            for (var i = 0; i < count; i++)
                if (array[i]._id == id) return i;
            return -1;
        }

        private static bool Find<T>(T[] array, int count, byte id, out T state) where T : struct, IEntity
        {
            var i = IndexOf(array, count, id);
            state = i >= 0 ? array[i] : default;
            return i >= 0;
        }

        /// <summary>Removes the first entity with the id, shifting the rest down to keep order.</summary>
        private static void Remove<T>(T[] array, ref int count, byte id) where T : struct, IEntity
        {
            var i = IndexOf(array, count, id);
            if (i < 0) return;
            Array.Copy(array, i + 1, array, i, count - i - 1);
            array[--count] = default;
        }

        private static int Fill<T>(T[] target, T[] source)
        {
            Array.Clear(target);
            var count = Math.Min(source?.Length ?? 0, target.Length);
            if (count > 0) Array.Copy(source, target, count);
            return count;
        }

        /// <summary>
        /// Server entities in the server's order, local ones (isLocal) replaced by this world's
        /// entity with the same id. With serverDecides a local entity only the server has is
        /// taken from it; otherwise it is left out and this world's other local entities are kept.
        /// </summary>
        private static int Merge<T>(T[] mine, int count, T[] server, Func<T, bool> isLocal, bool serverDecides)
            where T : struct, IEntity
        {
            var own = mine.Take(count).Where(isLocal).ToList();
            var result = new List<T>();
            foreach (var s in server ?? Array.Empty<T>())
            {
                var i = isLocal(s) ? own.FindIndex(o => o._id != 0 && o._id == s._id) : -1;
                if (i >= 0)
                {
                    result.Add(own[i]);
                    own.RemoveAt(i);
                }
                else if (serverDecides || !isLocal(s))
                {
                    result.Add(s);
                }
            }

            if (!serverDecides) result.AddRange(own);
            return Fill(mine, result.ToArray());
        }
    }
}
