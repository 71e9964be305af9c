/*
 * Builds a new World from the test map builder's height map, base positions and box spawner, with
 * fixed entity caps; the map name is only logged.
 */
using System.Linq;
using Elbevo.Core.ECS.Entities;
using Elbevo.Game;
using UnityEngine;

namespace Elbevo.Networking.Sessions
{
    public static class WorldFactory
    {
        public static World Build(
            string mapName,
            int players,
            byte startBuddies)
        {
            Debug.Log("Should build map: " + mapName);
            var (heightMap, playerBasePos, boxSpawner) = TestMapBuilder.Build();

            // Width and height come from the height map's first and second dimensions. Take keeps
            // the first players base positions, or fewer if the map has fewer.
            var worldParams = new WorldParams
            {
                _width = heightMap.GetLength(0),
                _height = heightMap.GetLength(1),
                _maxBuddiesPerPlayer = 4,
                _maxBoxes = 20,
                _maxItems = 50,
                _maxProjectiles = 20,
                _maxVehicles = 10,
                _playerBasePositions = playerBasePos.Take(players).ToArray(),
                _startBuddies = startBuddies,
                _boxSpawner = boxSpawner
            };

            var world = new World(worldParams);
            world._heightMap = heightMap;

            return world;
        }
    }
}
