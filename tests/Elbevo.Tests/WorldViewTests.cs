/*
 * Tests three parts of the game world. First, LocalIdProvider drains the spawn and despawn event
 * lists of a world from WorldFactory, and the freed ids can be handed out again. Second,
 * WorldRenderer turns pooled views on and off as successive world states are applied. Third,
 * MapRenderer builds a height mesh from a byte grid and then reuses it. The two renderer tests
 * boot the game scene through Harness before touching scene objects.
 */
using System.Linq;
using System.Numerics;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events.DespawnEvents;
using Elbevo.Core.ECS.Events.SpawnEvents;
using Elbevo.Core.ECS.Types;
using Elbevo.Game;
using Elbevo.Networking;
using Elbevo.Networking.Sessions;
using UnityEngine;
using Xunit;

namespace Elbevo.Tests
{
    public class WorldViewTests
    {
        [Fact]
        public void LocalIdProviderSpawnsAndDespawnsEachKindAndHandsIdsBack()
        {
            var world = WorldFactory.Build("test", 2, 2);
            var provider = new LocalIdProvider();
            var at = new System.Numerics.Vector3(3, 2, 3);
            world._spawnEvents.Add(new ItemSpawnEvent { Position = at, Type = ItemType.Pistol });
            world._spawnEvents.Add(new VehicleSpawnEvent { Position = at, Type = VehicleType.Tank });
            world._spawnEvents.Add(new BuddySpawnEvent { Position = at, PlayerId = 1 });
            world._spawnEvents.Add(new ProjectileSpawnEvent { Position = at, Type = ProjectileType.Rocket });
            world._spawnEvents.Add(new BoxSpawnEvent { Position = at });
            provider.ProcessSpawnsAndDespawns(world);

            Assert.Empty(world._spawnEvents);
            // The built world already holds four buddies, so the one spawned buddy makes five,
            // while every other kind goes from zero to one.
            Assert.Equal((1, 1, 5, 1, 1), (world._itemCount, world._vehicleCount, world._buddyCount, world._projectileCount, world._boxCount));

            world._despawnEvents.Add(new ItemDespawnEvent { EntityId = world._items[0]._id });
            world._despawnEvents.Add(new VehicleDespawnEvent { EntityId = world._vehicles[0]._id });
            world._despawnEvents.Add(new BuddyDespawnEvent { EntityId = world._buddies[4]._id });
            world._despawnEvents.Add(new ProjectileDespawnEvent { EntityId = world._projectiles[0]._id });
            world._despawnEvents.Add(new BoxDespawnEvent { EntityId = world._boxes[0]._id });
            provider.ProcessSpawnsAndDespawns(world);

            Assert.Empty(world._despawnEvents);
            Assert.Equal((0, 0, 4, 0, 0), (world._itemCount, world._vehicleCount, world._buddyCount, world._projectileCount, world._boxCount));
            // Two bases and four buddies hold 6 of the 255 ids; every other id is free again.
            var free = Enumerable.Range(0, 249).Select(_ => world.GetFreeId()).ToList();
            // All 249 draws being distinct shows that no freed id is handed out twice.
            Assert.Equal(249, free.Distinct().Count());
        }

        [Fact]
        public void WorldRendererBringsPooledObjectsInAndOutAsTheWorldChanges()
        {
            Harness.Boot("GameScene");
            var renderer = Harness.Find("WorldRenderer").GetComponent<WorldRenderer>();
            var world = WorldFactory.Build("test", 2, 2);
            // Init runs before the first ApplyWorld, which activates one pooled view per buddy and
            // per base.
            renderer.Init(world);
            renderer.ApplyWorld(world);
            var pool = ObjectPool.Instance;
            Assert.Equal(4, pool.BuddyPool.GetAllActive().Count);
            Assert.Equal(2, pool.BasePool.GetAllActive().Count);

            var next = world.Clone(1);
            var gone = next._buddies[0]._id;
            // The view is fetched before the despawn so it can be checked for deactivation
            // afterwards.
            var goneView = pool.BuddyPool.GetById(gone);
            next.DespawnBuddy(gone);
            next.SpawnBox(next.GetFreeId(), new System.Numerics.Vector3(8, 2, 8));
            renderer.ApplyWorld(next);

            Assert.Equal(3, pool.BuddyPool.GetAllActive().Count);
            Assert.False(goneView.gameObject.activeSelf);
            var box = pool.BoxPool.GetAllActive().Single().obj;
            Assert.True(box.gameObject.activeSelf);
            // The box's System.Numerics position reaches the transform with the same coordinates.
            Assert.Equal(new UnityEngine.Vector3(8, 2, 8), box.transform.position);
        }

        [Fact]
        public void MapRendererBuildsTheMeshOnceThenMovesHeights()
        {
            Harness.Boot("GameScene");
            var map = Harness.Find("Map").GetComponent<MapRenderer>();
            var heights = new byte[3, 3];
            heights[1, 1] = 4;
            map.DrawMap(heights);
            var mesh = map.GetComponent<MeshFilter>().mesh;

            // A 3×3 grid gives 9 corner vertices plus 4 cell centres, or 13; each of the 4 cells
            // has 4 triangles of 3 indices, giving 48.
            Assert.Equal(13, mesh.vertices.Length);
            Assert.Equal(48, mesh.triangles.Length);
            // Vertex 4 is corner [1,1], at index 1·3+1.
            Assert.Equal(4, mesh.vertices[4].y);
            // Each cell's centre vertex is the mean of its four corners.
            Assert.Equal(1, mesh.vertices[9].y);

            heights[1, 1] = 0;
            heights[2, 2] = 8;
            map.DrawMap(heights);
            // The second draw changes heights on the same mesh object instead of building a new
            // one.
            Assert.Same(mesh, map.GetComponent<MeshFilter>().mesh);
            Assert.Equal(0, mesh.vertices[4].y);
            Assert.Equal(8, mesh.vertices[8].y);
            // Vertex 12 is the last cell's centre, with corners 0, 0, 0 and 8, so its mean is 2.
            Assert.Equal(2, mesh.vertices[12].y);
        }
    }
}
