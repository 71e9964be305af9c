// Stand-in for the maker's shared game core (Elbevo.Core): the game rules, run in the order
// Decide, BuildSensors, System, (spawns and despawns), Simulate.
using System;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Core.ECS
{
    public class Simulation
    {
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

        /// <summary>Applies one player's intent to that player's base and active buddy.</summary>
        public void Decide(World world, byte playerId, Intent intent)
        {
        }

        /// <summary>Fills what entities perceive (e.g. BuddyState._boxInRangeId).</summary>
        public void BuildSensors(World world)
        {
        }

        /// <summary>Server-side rules (spawning, building, pickups, deaths); skipped on a client.</summary>
        public void System(World world)
        {
        }

        /// <summary>Physics: gravity, ground, projectile flight and impacts.</summary>
        public void Simulate(World world)
        {
        }
    }
}
