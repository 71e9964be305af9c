/*
 * Handles a world's spawn and despawn events on a predicting client, acting only on projectile
 * events. Predicted projectiles are spawned with entity id 0 and tagged with a PredictionId built
 * from the world's tick, the local player and a per-call counter. The event lists are left as they
 * are.
 */
using System;
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events.DespawnEvents;
using Elbevo.Core.ECS.Events.SpawnEvents;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Networking
{
    public class NetworkIdProvider : IIdProvider
    {
        private readonly int _localPlayerId;
        /// <summary>
        /// Reset to 0 at the start of each call, so within one pass the first projectile gets 1 and
        /// the second gets 2; being a byte, it wraps after 255.
        /// </summary>
        private byte _predictionId;

        public NetworkIdProvider(int localPlayerId)
        {
            _localPlayerId = localPlayerId;
        }

        public void ProcessSpawnsAndDespawns(World world)
        {
            _predictionId = 0;
            ProcessPredictedSpawns(world);
            ProcessPredictedDestroys(world);
        }


        private void ProcessPredictedSpawns(World world)
        {
            foreach (var sEvent in world._spawnEvents)
                switch (sEvent)
                {
                    case ProjectileSpawnEvent projectile:
                    {
                        var predictionId = new PredictionId
                        {
                            _predictionId = ++_predictionId,
                            _tick = world._tick,
                            _ownerId = (byte)_localPlayerId
                        };
                        // Entity id 0 is passed instead of an id from the free pool; the
                        // PredictionId distinguishes the spawn.
                        world.SpawnProjectile(0, projectile.Position, projectile.LinearVelocity,
                            projectile.Type, predictionId);
                        break;
                    }
                }
        }

        private void ProcessPredictedDestroys(World world)
        {
            foreach (var dEvent in world._despawnEvents)
                switch (dEvent)
                {
                    case ProjectileDespawnEvent projectile:
                    {
                        // Despawning here does not hand the id back to any pool.
                        world.DespawnProjectile(projectile.EntityId);
                        break;
                    }
                }
        }
    }
}
