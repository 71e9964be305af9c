// Stand-in for the maker's shared game core (Elbevo.Core): the game rules, run in the order
// Decide, BuildSensors, System, (spawns and despawns), Simulate. Plain rules, one for each thing the
// client shows, worked out from the world and the intents only (no randomness, no clock), so a
// client's prediction and the server reach the same result.
using System;
using System.Collections.Generic;
using System.Numerics;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events;
using Elbevo.Core.ECS.Events.DespawnEvents;
using Elbevo.Core.ECS.Events.SpawnEvents;
using Elbevo.Core.ECS.RendererEvents;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Core.ECS
{
    public class Simulation
    {
        // Units, seconds and degrees.
        private const float Gravity = 20f, WalkSpeed = 4f, JumpSpeed = 6f, DriveSpeed = 5f, TurnSpeed = 90f;
        private const float BoxRange = 1.5f, ItemRange = 1f, VehicleRange = 2.5f, BaseRange = 3f, CrushRange = 1.5f;
        private const float BlastRange = 2f, ShotLength = 10f, CarryHeight = 1.5f;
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
            var orders = Enum.GetValues<BoxBuildType>().Length;
            if (intent._switchTask) home._boxOrderType = (BoxBuildType)(((int)home._boxOrderType + 1) % orders);
            if (intent._switchBuddy) home._activeBuddyIndex = NextSlot(home._buddyIds, home._activeBuddyIndex);
            if (home._activeBuddyIndex < 0) return;
            var i = Index(world._buddies, world._buddyCount, home._buddyIds[home._activeBuddyIndex]);
            if (i < 0 || world._buddies[i]._health <= 0) return;
            var id = world._buddies[i]._id;
            var carried = Array.FindIndex(world._boxes, 0, world._boxCount, x => x._buddyId == id);
            ref var buddy = ref world._buddies[i];
            if (intent._destroy && carried >= 0)
                world._despawnEvents.Add(new BoxDespawnEvent { EntityId = world._boxes[carried]._id });
            if (buddy._vehicleId != 0) Drive(world, buddy._vehicleId, intent);
            else Walk(world, ref buddy, intent, playerId, intent._destroy ? -2 : carried);
            if (intent._action) EnterOrLeave(world, ref buddy);
        }

        /// <summary>Each buddy on foot senses the nearest free box; projectiles that landed go.</summary>
        public void BuildSensors(World world)
        {
            for (var i = 0; i < world._buddyCount; i++)
            {
                ref var buddy = ref world._buddies[i];
                buddy._boxInRangeId = 0;
                var best = BoxRange;
                for (var k = 0; k < world._boxCount && buddy._vehicleId == 0; k++)
                {
                    var d = Vector3.Distance(world._boxes[k]._position, buddy._position);
                    if (world._boxes[k]._buddyId != 0 || d >= best) continue;
                    best = d;
                    buddy._boxInRangeId = world._boxes[k]._id;
                }
            }

            // Simulate stops a projectile where it lands (velocity zero); it goes here, a tick later,
            // as events raised after the id provider ran would be lost with the next tick's clone.
            for (var i = 0; i < world._projectileCount; i++)
                if (world._projectiles[i]._linearVelocity == Vector3.Zero)
                    world._despawnEvents.Add(new ProjectileDespawnEvent { EntityId = world._projectiles[i]._id });
        }

        /// <summary>Server-side rules (spawning, building, pickups, deaths); skipped on a client.</summary>
        public void System(World world)
        {
            if (_isClient) return;
            ref var spawner = ref world._boxSpawner;
            if (world._boxCount < world._boxes.Length && --spawner._countdown <= 0)
            {
                spawner._countdown = spawner._interval;
                var (x, z) = (spawner._position._x, spawner._position._y);
                world._spawnEvents.Add(new BoxSpawnEvent { Position = new Vector3(x, world.GetMapHeight(x, z) + 2, z) });
            }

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
                v._position = Clamp(world, v._position) with { Y = world.GetMapHeight(v._position.X, v._position.Z) };
            }

            for (var i = 0; i < world._buddyCount; i++)
            {
                ref var b = ref world._buddies[i];
                if (b._cooldownTicks > 0) b._cooldownTicks--;
                var riding = world.GetVehicleById(b._vehicleId, out var vehicle);
                if (riding) (b._position, b._linearVelocity) = (vehicle._position + Up, Vector3.Zero);
                b._isGrounded = riding || Fall(world, ref b._position, ref b._linearVelocity);
                b._linearVelocity.X = b._linearVelocity.Z = 0; // Move sets the walk for one tick only.
            }

            for (var i = 0; i < world._boxCount; i++)
            {
                ref var box = ref world._boxes[i];
                var carried = world.GetBuddyById(box._buddyId, out var carrier);
                if (carried) (box._position, box._linearVelocity) = (carrier._position + Up * CarryHeight, Vector3.Zero);
                box._isGrounded = !carried && Fall(world, ref box._position, ref box._linearVelocity);
                if (box._isGrounded) box._linearVelocity = Vector3.Zero;
            }

            for (var i = 0; i < world._projectileCount; i++)
            {
                ref var p = ref world._projectiles[i];
                if (p._linearVelocity == Vector3.Zero) continue;
                p._linearVelocity.Y -= Gravity * Dt;
                p._position += p._linearVelocity * Dt;
                var ground = world.GetMapHeight(p._position.X, p._position.Z);
                if (Clamp(world, p._position) != p._position) p._linearVelocity = Vector3.Zero;
                if (p._linearVelocity == Vector3.Zero || p._position.Y > ground) continue;
                p._position.Y = ground;
                p._linearVelocity = Vector3.Zero;
                Explode(world, p._position, p._projectileType == ProjectileType.Rocket ? 50 : 40);
            }
        }

        /// <summary>On foot: move, look, jump, carry (carried -2: the box is being destroyed) and attack.</summary>
        private void Walk(World world, ref BuddyState buddy, Intent intent, byte playerId, int carried)
        {
            var move = intent._move.Length() > 1 ? Vector2.Normalize(intent._move) : intent._move;
            (buddy._linearVelocity.X, buddy._linearVelocity.Z) = (move.X * WalkSpeed, move.Y * WalkSpeed);
            if (intent._look != Vector2.Zero) buddy._yaw = MathF.Atan2(intent._look.X, intent._look.Y);
            if (intent._jump && buddy._isGrounded) buddy._linearVelocity.Y = JumpSpeed;
            var forward = new Vector3(MathF.Sin(buddy._yaw), 0, MathF.Cos(buddy._yaw));

            var k = Index(world._boxes, world._boxCount, buddy._boxInRangeId);
            if (intent._carry && carried >= 0)
            {
                // Tossed a little forward and up: it lands about a unit in front, spinning.
                world._boxes[carried]._buddyId = 0;
                world._boxes[carried]._linearVelocity = forward * 2 + Up * 3;
            }
            else if (intent._carry && carried == -1 && k >= 0 && world._boxes[k]._buddyId == 0)
            {
                world._boxes[k]._buddyId = buddy._id;
                world._boxes[k]._position = buddy._position + Up * CarryHeight;
            }

            if (!intent._attack || buddy._cooldownTicks > 0 || buddy._ammo <= 0 || buddy._weaponType == 0) return;
            buddy._ammo--;
            buddy._cooldownTicks = buddy._weaponType == WeaponType.Pistol ? _tickRate / 4 : _tickRate;
            var origin = buddy._position + Up;
            var rocket = buddy._weaponType == WeaponType.Bazooka;
            if (buddy._weaponType == WeaponType.Pistol) Shoot(world, origin, forward, playerId);
            else
                world._spawnEvents.Add(new ProjectileSpawnEvent
                {
                    Position = origin + forward * 0.5f, OwnerId = playerId,
                    LinearVelocity = rocket ? forward * 16 + Up * 3 : forward * 6 + Up * 6,
                    Type = rocket ? ProjectileType.Rocket : ProjectileType.Granade
                });
        }

        /// <summary>Hitscan: hurts the nearest enemy buddy within 0.6 of the line; the tracer stops there.</summary>
        private static void Shoot(World world, Vector3 origin, Vector3 direction, byte playerId)
        {
            var (length, hit) = (ShotLength, -1);
            for (var i = 0; i < world._buddyCount; i++)
            {
                var other = world._buddies[i];
                var to = other._position + Up - origin;
                var t = Vector3.Dot(to, direction);
                if (other._baseId == playerId || other._health <= 0 || t <= 0 || t >= length ||
                    (to - direction * t).Length() > 0.6f) continue;
                (length, hit) = (t, i);
            }

            if (hit >= 0) world._buddies[hit]._health -= 20;
            world._rendererShootEvents.Add(new RendererShootEvent
                { _ownerId = playerId, _origin = origin, _direction = direction, _length = length });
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
            var step = Math.Clamp(intent._move.Y, -1, 1) * DriveSpeed * Dt;
            v._position = Clamp(world, v._position + new Vector3(MathF.Sin(a), 0, MathF.Cos(a)) * step);
        }

        /// <summary>Leaves the ridden vehicle or enters the nearest free one;
        /// leaving puts the buddy 2 units right of the hull.</summary>
        private static void EnterOrLeave(World world, ref BuddyState buddy)
        {
            if (world.GetVehicleById(buddy._vehicleId, out var ridden))
            {
                var a = ridden._rotationBottom * MathF.PI / 180;
                buddy._position = Clamp(world, ridden._position + new Vector3(MathF.Cos(a), 0, -MathF.Sin(a)) * 2);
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

        /// <summary>A box lying within BaseRange of a base centre becomes its order, if there is room.</summary>
        private void BuildOrders(World world)
        {
            for (var i = 0; i < world._boxCount; i++)
            {
                var box = world._boxes[i];
                for (var b = 0; b < world._baseCount && box._buddyId == 0 && box._isGrounded; b++)
                {
                    ref var home = ref world._bases[b];
                    var order = home._boxOrderType;
                    var centre = new Vector3(home._centerPoint._x, 0, home._centerPoint._y);
                    if (Flat(box._position, centre) > BaseRange) continue;
                    var slot = Array.IndexOf(home._buddyIds, (byte)0);
                    SpawnEvent made = order switch
                    {
                        BoxBuildType.Buddy or BoxBuildType.SuperBuddy when slot >= 0 =>
                            new BuddySpawnEvent { PlayerId = home._id, IsSuperBuddy = order == BoxBuildType.SuperBuddy },
                        BoxBuildType.Tank when world._vehicleCount < world._vehicles.Length =>
                            new VehicleSpawnEvent { Type = VehicleType.Tank },
                        BoxBuildType.Pistol or BoxBuildType.Granade or BoxBuildType.Bazooka
                            when world._itemCount < world._items.Length =>
                            new ItemSpawnEvent { Type = Enum.Parse<ItemType>(order.ToString()) },
                        _ => null
                    };
                    if (made == null) continue;
                    made.Position = box._position;
                    world._spawnEvents.Add(made);
                    world._despawnEvents.Add(new BoxDespawnEvent { EntityId = box._id });
                    home._boxOrderType = BoxBuildType.None;
                    _log?.Invoke($"Base {home._id} built {order} from box {box._id}");
                    break;
                }
            }
        }

        /// <summary>A buddy on foot takes the weapon and ammo of an item within ItemRange.</summary>
        private static void PickUpItems(World world)
        {
            var taken = new List<byte>();
            for (var i = 0; i < world._buddyCount; i++)
            {
                ref var buddy = ref world._buddies[i];
                for (var k = 0; k < world._itemCount && buddy._vehicleId == 0 && buddy._health > 0; k++)
                {
                    var item = world._items[k];
                    if (taken.Contains(item._id) || Vector3.Distance(item._position, buddy._position) > ItemRange)
                        continue;
                    buddy._weaponType = Enum.Parse<WeaponType>(item._itemType.ToString());
                    buddy._ammo = item._itemType == ItemType.Pistol ? 12 : 3;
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
                for (var i = 0; i < world._buddyCount && rider >= 0; i++)
                {
                    ref var other = ref world._buddies[i];
                    if (other._baseId == world._buddies[rider]._baseId || other._vehicleId != 0 ||
                        other._health <= 0 || Flat(other._position, world._vehicles[k]._position) > CrushRange) continue;
                    (other._isCrushed, other._health, other._cooldownTicks) = (true, 0, _tickRate);
                }
            }
        }

        /// <summary>Lowers the 3x3 tiles round the impact by one (not below 0) and hurts buddies near it.</summary>
        private static void Explode(World world, Vector3 at, int damage)
        {
            var map = world._heightMap;
            int cx = (int)MathF.Round(at.X), cz = (int)MathF.Round(at.Z);
            for (var x = Math.Max(cx - 1, 0); x <= Math.Min(cx + 1, map.GetLength(0) - 1); x++)
            for (var z = Math.Max(cz - 1, 0); z <= Math.Min(cz + 1, map.GetLength(1) - 1); z++)
                if (map[x, z] > 0) map[x, z]--;
            for (var i = 0; i < world._buddyCount; i++)
                if (Vector3.Distance(world._buddies[i]._position, at) <= BlastRange)
                    world._buddies[i]._health -= damage;
        }

        private bool Fall(World world, ref Vector3 position, ref Vector3 velocity)
        {
            velocity.Y -= Gravity * Dt;
            position = Clamp(world, position + velocity * Dt);
            var ground = world.GetMapHeight(position.X, position.Z);
            if (position.Y > ground) return false;
            (position.Y, velocity.Y) = (ground, 0);
            return true;
        }

        private static Vector3 Clamp(World world, Vector3 p) =>
            new(Math.Clamp(p.X, 0, world._heightMap.GetLength(0) - 1), p.Y,
                Math.Clamp(p.Z, 0, world._heightMap.GetLength(1) - 1));

        private static float Flat(Vector3 a, Vector3 b) =>
            Vector2.Distance(new Vector2(a.X, a.Z), new Vector2(b.X, b.Z));

        private static int NextSlot(byte[] ids, int current)
        {
            for (var k = 1; k <= ids.Length; k++)
                if (ids[(current + k + ids.Length) % ids.Length] != 0) return (current + k + ids.Length) % ids.Length;
            return -1;
        }

        private static int Rider(World world, byte vehicleId) =>
            Array.FindIndex(world._buddies, 0, world._buddyCount, b => b._vehicleId == vehicleId);

        private static int Index<T>(T[] array, int count, int id) where T : struct, IEntity
        {
            for (var i = 0; i < count; i++)
                if (id != 0 && array[i]._id == id) return i;
            return -1;
        }
    }
}
