/*
 * Runs a single-machine match. Begin fills the shared match data with two ready players, builds
 * the world, creates a local id provider and a simulation, then raises WorldInitialized and
 * Started synchronously. Each step runs the simulation on the given world and intent, and the pre-
 * and post-tick hooks do nothing.
 */
using System;
using System.Collections.Generic;
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking.Types.Types;
using Elbevo.Game;
using Elbevo.Networking.Sessions;
using UnityEngine;

namespace Elbevo.Networking.Sessions
{
    public class LocalGameSession : IGameSession
    {
        private Simulation _simulation;

        public event Action<World, int> WorldInitialized;
        public event Action Started;

        public IIdProvider IdProvider { get; private set; }
        public int LocalPlayerId { get; private set; }

        public void Begin()
        {
            // The local player is player 1, matching the first entry below.
            LocalPlayerId = 1;

            MatchData.Instance.PlayerData = new List<PlayerData>
            {
                new()
                {
                    Id = 1,
                    Name = "Player 1",
                    IsReady = true
                },

                new()
                {
                    Id = 2,
                    Name = "Player 2",
                    IsReady = true
                }
            };
            // The player count given to the factory comes from the list just set, so it is 2.
            var world = WorldFactory.Build("DebugMap", MatchData.Instance.PlayerData.Count, 2);

            IdProvider = new LocalIdProvider();
            _simulation = new Simulation(Debug.Log);

            WorldInitialized?.Invoke(world, LocalPlayerId);
            Started?.Invoke();
        }

        public void DoStep(World world, Intent input)
        {
            // Forwards to the shared simulation step, passing this session's id provider and
            // player id.
            SimulationStep.Run(_simulation, IdProvider, LocalPlayerId, world, input);
        }

        public void PreTick(int tick)
        {
        }

        public void PostTick(int tick)
        {
        }
    }
}
