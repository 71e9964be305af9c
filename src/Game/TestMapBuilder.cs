using System;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.MathTypes;

namespace Elbevo.Game
{
    /// <summary>
    /// A small fixed test map: 32x32 tiles of flat ground at height 2 with a hill in the middle,
    /// a base near each corner and one box spawner in the centre.
    /// </summary>
    public static class TestMapBuilder
    {
        private const int Size = 32;

        public static (byte[,] heightMap, Vec2[] playerBasePos, BoxSpawner boxSpawner) Build()
        {
            var heightMap = new byte[Size, Size];
            for (var x = 0; x < Size; x++)
            for (var z = 0; z < Size; z++)
            {
                // The hill rises 4 tiles at the centre and falls off over a radius of 6 tiles.
                var distance = MathF.Sqrt((x - 16) * (x - 16) + (z - 16) * (z - 16));
                heightMap[x, z] = (byte)(2 + Math.Max(0, (int)MathF.Round(4 - distance * 4 / 6)));
            }

            var playerBasePos = new[]
            {
                new Vec2 { _x = 6, _y = 6 },
                new Vec2 { _x = 25, _y = 25 },
                new Vec2 { _x = 25, _y = 6 },
                new Vec2 { _x = 6, _y = 25 }
            };
            var boxSpawner = new BoxSpawner { _position = new Vec2 { _x = 16, _y = 10 }, _interval = 320 };
            return (heightMap, playerBasePos, boxSpawner);
        }
    }
}
