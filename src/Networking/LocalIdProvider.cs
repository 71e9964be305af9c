/*
 * Applies a world's queued spawn and despawn events directly. Spawns take entity ids from the
 * world's free pool, and despawns hand their ids back. Spawns are processed before despawns, and
 * each event list is cleared after its pass, so each queued event is consumed by a single call.
 */
using System;
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events.DespawnEvents;
using Elbevo.Core.ECS.Events.SpawnEvents;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Networking
{
    public class LocalIdProvider : IIdProvider
    {
        public void ProcessSpawnsAndDespawns(World world)
        {
            ProcessSpawnEvents(world);
            ProcessDespawnEvents(world);
        }

        private void ProcessSpawnEvents(World world)
        {
            // Each spawn case takes a fresh id from GetFreeId before creating the entity. Event
            // types not matched by the switch create nothing and are dropped when the list is
            // cleared.
            foreach (var spawnEvent in world._spawnEvents)
                switch (spawnEvent)
                {
                    case ItemSpawnEvent item:
                    {
                        var itemId = world.GetFreeId();
                        world.SpawnItem(itemId, item.Position, item.Type);
                        break;
                    }
                    case VehicleSpawnEvent vehicle:
                    {
                        var vehicleId = world.GetFreeId();
                        world.SpawnVehicle(vehicleId, vehicle.Position, vehicle.Type);
                        break;
                    }
                    case BuddySpawnEvent buddy:
                    {
                        var buddyId = world.GetFreeId();
                        world.SpawnBuddy(buddyId, buddy.PlayerId, buddy.Position, buddy.IsSuperBuddy);
                        break;
                    }
                    case ProjectileSpawnEvent projectile:
                    {
                        var projectileId = world.GetFreeId();
                        // Local projectiles get a PredictionId carrying only the current tick,
                        // whereas NetworkIdProvider also sets an owner and a counter.
                        world.SpawnProjectile(projectileId, projectile.Position, projectile.LinearVelocity,
                            projectile.Type, new PredictionId { _tick = world._tick });
                        break;
                    }
                    case BoxSpawnEvent box:
                    {
                        var boxId = world.GetFreeId();
                        world.SpawnBox(boxId, box.Position);
                        break;
                    }
                }

            // Clearing after the loop keeps the same events from spawning entities again on the
            // next call.
            world._spawnEvents.Clear();
        }

        private void ProcessDespawnEvents(World world)
        {
            // Each despawn removes the entity and then returns its id to the pool, so later spawns
            // can reuse it.
            foreach (var e in world._despawnEvents)
                switch (e)
                {
                    case ItemDespawnEvent item:
                    {
                        Console.WriteLine("Drin 123");
                        // The id comes from the base event's EntityId, as in every other case.
                        world.DespawnItem(e.EntityId);
                        world.ReturnFreeId(e.EntityId);
                        break;
                    }
                    case VehicleDespawnEvent vehicle:
                    {
                        world.DespawnVehicle(e.EntityId);
                        world.ReturnFreeId(e.EntityId);
                        break;
                    }
                    case BuddyDespawnEvent buddy:
                    {
                        world.DespawnBuddy(e.EntityId);
                        world.ReturnFreeId(e.EntityId);
                        break;
                    }
                    case ProjectileDespawnEvent projectile:
                    {
                        world.DespawnProjectile(e.EntityId);
                        world.ReturnFreeId(e.EntityId);
                        break;
                    }
                    case BoxDespawnEvent box:
                    {
                        world.DespawnBox(e.EntityId);
                        world.ReturnFreeId(e.EntityId);
                        break;
                    }
                }

            // Cleared for the same reason as the spawn list, so no despawn is applied twice.
            world._despawnEvents.Clear();
        }
    }
}
