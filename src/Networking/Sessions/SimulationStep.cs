/*
 * Advances a world one tick in place, in a fixed stage order: decisions from the local player's
 * input, sensors, systems, id-provider spawns and despawns, then simulation.
 * NetworkedGameSession.DoStep forwards here, so resimulated ticks use the same order.
 */
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking;
using Elbevo.Core.Networking.Types.Lobby;
using Elbevo.Core.Simulation;
using Elbevo.Game;
using Elbevo.Services.Interfaces;
using UnityEngine;

namespace Elbevo.Networking.Sessions
{
    public static class SimulationStep
    {
        public static void Run(
            Simulation simulation,
            IIdProvider idProvider,
            int localPlayerId,
            World world,
            Intent input)
        {
            simulation.Decide(world, (byte)localPlayerId, input);
            simulation.BuildSensors(world);
            simulation.System(world);
            idProvider.ProcessSpawnsAndDespawns(world);
            simulation.Simulate(world);
        }
    }
}
