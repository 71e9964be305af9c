// Stand-in for the maker's shared game core (Elbevo.Core): the game rules, run in the order
// Decide, BuildSensors, System, (spawns and despawns), Simulate. Plain rules, one for each thing the
// client shows, worked out from the world and the intents only (no randomness, no clock), so a
// client's prediction and the server reach the same result.
using System;
using System.Collections.Generic;
using System.Numerics;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events.DespawnEvents;
using Elbevo.Core.ECS.Events.SpawnEvents;
using Elbevo.Core.ECS.RendererEvents;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Core.ECS
{
    public class Simulation
    {
        // Units, seconds and degrees.
        private const float Gravity = 20f;
        private const float WalkSpeed = 4f;
        private const float JumpSpeed = 6f;
        private const float DriveSpeed = 5f;
        private const float TurnSpeed = 90f;
        private const float BoxRange = 1.5f;
        private const float ItemRange = 1f;
        private const float VehicleRange = 2.5f;
        private const float BaseRange = 3f;
        private const float CrushRange = 1.5f;
        private const float BlastRange = 2f;
        private const float ShotLength = 10f;
        private const float CarryHeight = 1.5f;
        private static readonly Vector3 Up = Vector3.UnitY;

        private readonly Action<string> _log;
        private readonly bool _isClient;
        private readonly int _tickRate;

        /// <param name="isClient">A networked client predicts: it skips the server-only System rules.</param>
        public Simulation(Action<string> log, bool isClient = false, int tickRate = 64)
        {
            _log = log;
            _isClient = isClient;
            _tickRate = tickRate;
        }

        private float Dt => 1f / _tickRate;

        /// <summary>Applies one player's intent to that player's base and active buddy.</summary>
        public void Decide(World world, byte playerId, Intent intent)
        {
            var b = Index(world._bases, world._baseCount, playerId);
            if (b < 0) return;
            ref var home = ref world._bases[b];
            if (intent._switchTask)
                home._boxOrderType = (BoxBuildType)(((int)home._boxOrderType + 1) % Enum.GetValues<BoxBuildType>().Length);
            if (intent._switchBuddy) home._activeBuddyIndex = NextSlot(home._buddyIds, home._activeBuddyIndex);
            if (home._activeBuddyIndex < 0) return;
            var i = Index(world._buddies, world._buddyCount, home._buddyIds[home._activeBuddyIndex]);
            if (i < 0 || world._buddies[i]._health <= 0) return;
            ref var buddy = ref world._buddies[i];

            var carried = Carried(world, buddy._id);
            if (intent._destroy && carried >= 0)
                world._despawnEvents.Add(new BoxDespawnEvent { EntityId = world._boxes[carried]._id });
            if (buddy._vehicleId != 0) Drive(world, buddy._vehicleId, intent);
            else Walk(world, ref buddy, intent, playerId, carried);
            if (intent._action) EnterOrLeave(world, ref buddy);
        }

        /// <summary>Fills what entities perceive: each buddy's nearest free box; landed projectiles go.</summary>
        public void BuildSensors(World world)
        {
            for (var i = 0; i < world._buddyCount; i++)
            {
                ref var buddy = ref world._buddies[i];
                buddy._boxInRangeId = 0;
                if (buddy._vehicleId != 0) continue;
                var best = BoxRange;
                for (var k = 0; k < world._boxCount; k++)
                {
                    var d = Vector3.Distance(world._boxes[k]._position, buddy._position);
                    if (world._boxes[k]._buddyId != 0 || d >= best) continue;
                    best = d;
                    buddy._boxInRangeId = world._boxes[k]._id;
                }
            }

            // Simulate stops a projectile where it lands (velocity zero); it goes here, in the next
            // tick, because events raised after the id provider would be lost with the next clone.
            for (var i = 0; i < world._projectileCount; i++)
                if (world._projectiles[i]._linearVelocity == Vector3.Zero)
                    world._despawnEvents.Add(new ProjectileDespawnEvent { EntityId = world._projectiles[i]._id });
        }

        /// <summary>Server-side rules (spawning, building, pickups, deaths); skipped on a client.</summary>
        public void System(World world)
        {
            if (_isClient) return;
            SpawnBoxes(world);
            BuildOrders(world);
            PickUpItems(world);
            Crush(world);
            for (var i = 0; i < world._buddyCount; i++)
                if (world._buddies[i]._health <= 0 && world._buddies[i]._cooldownTicks <= 0)
                    world._despawnEvents.Add(new BuddyDespawnEvent { EntityId = world._buddies[i]._id });
        }

        /// <summary>Physics: gravity, ground, projectile flight and impacts.</summary>
        public void Simulate(World world)
        {
            for (var i = 0; i < world._vehicleCount; i++)
            {
                ref var v = ref world._vehicles[i];
                v._position = Clamp(world, v._position);
                v._position.Y = world.GetMapHeight(v._position.X, v._position.Z);
            }

            for (var i = 0; i < world._buddyCount; i++)
            {
                ref var b = ref world._buddies[i];
                if (b._cooldownTicks > 0) b._cooldownTicks--;
                if (b._vehicleId != 0 && world.GetVehicleById(b._vehicleId, out var vehicle))
                {
                    b._position = vehicle._position + Up;
                    b._linearVelocity = Vector3.Zero;
                    b._isGrounded = true;
                    continue;
                }

                b._isGrounded = Fall(world, ref b._position, ref b._linearVelocity);
                // Move sets the walking velocity for one tick only.
                b._linearVelocity.X = b._linearVelocity.Z = 0;
            }

            for (var i = 0; i < world._boxCount; i++)
            {
                ref var box = ref world._boxes[i];
                if (box._buddyId != 0 && world.GetBuddyById(box._buddyId, out var carrier))
                {
                    box._position = carrier._position + Up * CarryHeight;
                    box._linearVelocity = Vector3.Zero;
                    box._isGrounded = false;
                    continue;
                }

                box._isGrounded = Fall(world, ref box._position, ref box._linearVelocity);
                if (box._isGrounded) box._linearVelocity = Vector3.Zero;
            }

            for (var i = 0; i < world._projectileCount; i++)
            {
                ref var p = ref world._projectiles[i];
                if (p._linearVelocity == Vector3.Zero) continue;
                p._linearVelocity.Y -= Gravity * Dt;
                p._position += p._linearVelocity * Dt;
                if (Clamp(world, p._position) != p._position)
                {
                    p._linearVelocity = Vector3.Zero;
                    continue;
                }

                var ground = world.GetMapHeight(p._position.X, p._position.Z);
                if (p._position.Y > ground) continue;
                p._position.Y = ground;
                p._linearVelocity = Vector3.Zero;
                Explode(world, p._position, p._projectileType == ProjectileType.Rocket ? 50 : 40);
            }
        }

        private void Walk(World world, ref BuddyState buddy, Intent intent, byte playerId, int carried)
        {
            var move = intent._move.Length() > 1 ? Vector2.Normalize(intent._move) : intent._move;
            buddy._linearVelocity.X = move.X * WalkSpeed;
            buddy._linearVelocity.Z = move.Y * WalkSpeed;
            if (intent._look != Vector2.Zero) buddy._yaw = MathF.Atan2(intent._look.X, intent._look.Y);
            if (intent._jump && buddy._isGrounded) buddy._linearVelocity.Y = JumpSpeed;
            var forward = new Vector3(MathF.Sin(buddy._yaw), 0, MathF.Cos(buddy._yaw));

            if (intent._carry && !intent._destroy && carried >= 0)
            {
                // Tossed a little forward and up, so it lands about a unit in front (and spins).
                world._boxes[carried]._buddyId = 0;
                world._boxes[carried]._linearVelocity = forward * 2 + Up * 3;
            }
            else if (intent._carry && !intent._destroy && buddy._boxInRangeId != 0)
            {
                var k = Index(world._boxes, world._boxCount, buddy._boxInRangeId);
                if (k >= 0 && world._boxes[k]._buddyId == 0)
                {
                    world._boxes[k]._buddyId = buddy._id;
                    world._boxes[k]._position = buddy._position + Up * CarryHeight;
                }
            }

            if (!intent._attack || buddy._cooldownTicks > 0 || buddy._ammo <= 0 || buddy._weaponType == WeaponType.None)
                return;
            buddy._ammo--;
            buddy._cooldownTicks = buddy._weaponType == WeaponType.Pistol ? _tickRate / 4 : _tickRate;
            var origin = buddy._position + Up;
            if (buddy._weaponType == WeaponType.Pistol)
            {
                Shoot(world, origin, forward, playerId);
                return;
            }

            var rocket = buddy._weaponType == WeaponType.Bazooka;
            world._spawnEvents.Add(new ProjectileSpawnEvent
            {
                Position = origin + forward * 0.5f,
                LinearVelocity = rocket ? forward * 16 + Up * 3 : forward * 6 + Up * 6,
                Type = rocket ? ProjectileType.Rocket : ProjectileType.Granade,
                OwnerId = playerId
            });
        }

        /// <summary>Hitscan: hurts the nearest enemy buddy within 0.6 of the line; the tracer stops there.</summary>
        private static void Shoot(World world, Vector3 origin, Vector3 direction, byte playerId)
        {
            var length = ShotLength;
            var hit = -1;
            for (var i = 0; i < world._buddyCount; i++)
            {
                var other = world._buddies[i];
                if (other._baseId == playerId || other._health <= 0) continue;
                var to = other._position + Up - origin;
                var t = Vector3.Dot(to, direction);
                if (t <= 0 || t >= length || (to - direction * t).Length() > 0.6f) continue;
                length = t;
                hit = i;
            }

            if (hit >= 0) world._buddies[hit]._health -= 20;
            world._rendererShootEvents.Add(new RendererShootEvent
            {
                _ownerId = playerId, _origin = origin, _direction = direction, _length = length
            });
        }

        /// <summary>Move y drives and x turns the hull; VehicleRot x turns the top.</summary>
        private void Drive(World world, byte vehicleId, Intent intent)
        {
            var k = Index(world._vehicles, world._vehicleCount, vehicleId);
            if (k < 0) return;
            ref var v = ref world._vehicles[k];
            v._rotationBottom = (v._rotationBottom + Math.Clamp(intent._move.X, -1, 1) * TurnSpeed * Dt) % 360;
            v._rotationTop.X = (v._rotationTop.X + Math.Clamp(intent._vehicleRot.X, -1, 1) * TurnSpeed * Dt) % 360;
            var a = v._rotationBottom * MathF.PI / 180;
            var forward = new Vector3(MathF.Sin(a), 0, MathF.Cos(a));
            v._position = Clamp(world, v._position + forward * (Math.Clamp(intent._move.Y, -1, 1) * DriveSpeed * Dt));
        }

        /// <summary>Leaves the ridden vehicle (stepping out to its right) or enters the nearest free one.</summary>
        private static void EnterOrLeave(World world, ref BuddyState buddy)
        {
            if (buddy._vehicleId != 0)
            {
                if (world.GetVehicleById(buddy._vehicleId, out var ridden))
                {
                    var a = ridden._rotationBottom * MathF.PI / 180;
                    buddy._position = Clamp(world, ridden._position + new Vector3(MathF.Cos(a), 0, -MathF.Sin(a)) * 2);
                }

                buddy._vehicleId = 0;
                return;
            }

            var best = VehicleRange;
            for (var k = 0; k < world._vehicleCount; k++)
            {
                var v = world._vehicles[k];
                var d = Flat(v._position, buddy._position);
                if (d >= best || Rider(world, v._id) >= 0) continue;
                best = d;
                buddy._vehicleId = v._id;
            }
        }

        /// <summary>Every _interval ticks a box drops in at the spawner, while there is room for one.</summary>
        private static void SpawnBoxes(World world)
        {
            ref var spawner = ref world._boxSpawner;
            if (world._boxCount >= world._boxes.Length || --spawner._countdown > 0) return;
            spawner._countdown = spawner._interval;
            var x = spawner._position._x;
            var z = spawner._position._y;
            world._spawnEvents.Add(new BoxSpawnEvent { Position = new Vector3(x, world.GetMapHeight(x, z) + 2, z) });
        }

        /// <summary>A box lying within BaseRange of a base centre becomes that base's order.</summary>
        private void BuildOrders(World world)
        {
            for (var i = 0; i < world._boxCount; i++)
            {
                var box = world._boxes[i];
                if (box._buddyId != 0 || !box._isGrounded) continue;
                for (var b = 0; b < world._baseCount; b++)
                {
                    ref var home = ref world._bases[b];
                    var centre = new Vector3(home._centerPoint._x, 0, home._centerPoint._y);
                    if (home._boxOrderType == BoxBuildType.None || Flat(box._position, centre) > BaseRange ||
                        !Build(world, home, box._position)) continue;
                    _log?.Invoke($"Base {home._id} built {home._boxOrderType} from box {box._id}");
                    world._despawnEvents.Add(new BoxDespawnEvent { EntityId = box._id });
                    home._boxOrderType = BoxBuildType.None;
                    break;
                }
            }
        }

        /// <summary>Asks for the order's spawn; false when there is no room for it (the box stays).</summary>
        private static bool Build(World world, BaseState home, Vector3 at)
        {
            switch (home._boxOrderType)
            {
                case BoxBuildType.Buddy:
                case BoxBuildType.SuperBuddy:
                    if (Array.IndexOf(home._buddyIds, (byte)0) < 0) return false;
                    world._spawnEvents.Add(new BuddySpawnEvent
                    {
                        Position = at, PlayerId = home._id, IsSuperBuddy = home._boxOrderType == BoxBuildType.SuperBuddy
                    });
                    return true;
                case BoxBuildType.Tank:
                    if (world._vehicleCount >= world._vehicles.Length) return false;
                    world._spawnEvents.Add(new VehicleSpawnEvent { Position = at, Type = VehicleType.Tank });
                    return true;
                default:
                    if (world._itemCount >= world._items.Length) return false;
                    var type = home._boxOrderType == BoxBuildType.Pistol ? ItemType.Pistol
                        : home._boxOrderType == BoxBuildType.Granade ? ItemType.Granade : ItemType.Bazooka;
                    world._spawnEvents.Add(new ItemSpawnEvent { Position = at, Type = type });
                    return true;
            }
        }

        /// <summary>A buddy on foot takes the weapon (and its ammo) of an item within ItemRange.</summary>
        private static void PickUpItems(World world)
        {
            var taken = new List<byte>();
            for (var i = 0; i < world._buddyCount; i++)
            {
                ref var buddy = ref world._buddies[i];
                if (buddy._vehicleId != 0 || buddy._health <= 0) continue;
                for (var k = 0; k < world._itemCount; k++)
                {
                    var item = world._items[k];
                    if (taken.Contains(item._id) || Vector3.Distance(item._position, buddy._position) > ItemRange)
                        continue;
                    (buddy._weaponType, buddy._ammo) = item._itemType switch
                    {
                        ItemType.Pistol => (WeaponType.Pistol, 12),
                        ItemType.Granade => (WeaponType.Granade, 3),
                        _ => (WeaponType.Bazooka, 3)
                    };
                    taken.Add(item._id);
                    world._despawnEvents.Add(new ItemDespawnEvent { EntityId = item._id });
                    break;
                }
            }
        }

        /// <summary>A tank with a rider flattens enemy buddies on foot under it; they lie there a second.</summary>
        private void Crush(World world)
        {
            for (var k = 0; k < world._vehicleCount; k++)
            {
                var rider = Rider(world, world._vehicles[k]._id);
                if (rider < 0) continue;
                for (var i = 0; i < world._buddyCount; i++)
                {
                    ref var other = ref world._buddies[i];
                    if (other._baseId == world._buddies[rider]._baseId || other._vehicleId != 0 || other._health <= 0 ||
                        Flat(other._position, world._vehicles[k]._position) > CrushRange) continue;
                    other._isCrushed = true;
                    other._health = 0;
                    other._cooldownTicks = _tickRate;
                }
            }
        }

        /// <summary>Lowers the 3x3 tiles round the impact by one (not below 0) and hurts buddies near it.</summary>
        private static void Explode(World world, Vector3 at, int damage)
        {
            var map = world._heightMap;
            int cx = (int)MathF.Round(at.X), cz = (int)MathF.Round(at.Z);
            for (var x = cx - 1; x <= cx + 1; x++)
            for (var z = cz - 1; z <= cz + 1; z++)
                if (x >= 0 && z >= 0 && x < map.GetLength(0) && z < map.GetLength(1) && map[x, z] > 0)
                    map[x, z]--;
            for (var i = 0; i < world._buddyCount; i++)
                if (Vector3.Distance(world._buddies[i]._position, at) <= BlastRange)
                    world._buddies[i]._health -= damage;
        }

        /// <summary>Gravity, then onto the ground; true when on the ground.</summary>
        private bool Fall(World world, ref Vector3 position, ref Vector3 velocity)
        {
            velocity.Y -= Gravity * Dt;
            position = Clamp(world, position + velocity * Dt);
            var ground = world.GetMapHeight(position.X, position.Z);
            if (position.Y > ground) return false;
            position.Y = ground;
            velocity.Y = 0;
            return true;
        }

        private static Vector3 Clamp(World world, Vector3 p) => new(Math.Clamp(p.X, 0, world._heightMap.GetLength(0) - 1),
            p.Y, Math.Clamp(p.Z, 0, world._heightMap.GetLength(1) - 1));

        private static float Flat(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.X, a.Z), new Vector2(b.X, b.Z));

        /// <summary>The next occupied squad slot after current (wrapping), -1 if none.</summary>
        private static int NextSlot(byte[] ids, int current)
        {
            for (var k = 1; k <= ids.Length; k++)
            {
                var slot = ((current + k) % ids.Length + ids.Length) % ids.Length;
                if (ids[slot] != 0) return slot;
            }

            return -1;
        }

        private static int Carried(World world, byte buddyId)
        {
            for (var k = 0; k < world._boxCount; k++)
                if (world._boxes[k]._buddyId == buddyId) return k;
            return -1;
        }

        private static int Rider(World world, byte vehicleId)
        {
            for (var i = 0; i < world._buddyCount; i++)
                if (world._buddies[i]._vehicleId == vehicleId) return i;
            return -1;
        }

        private static int Index<T>(T[] array, int count, int id) where T : struct, IEntity
        {
            for (var i = 0; i < count; i++)
                if (array[i]._id == id) return i;
            return -1;
        }
    }
}
