/*
 * Exercises gameplay in two ways. One test plays the local match through Harness input and checks
 * camera-relative movement. The others build a World with WorldFactory and step it directly
 * through SimulationStep, mirroring each tick into the scene's WorldRenderer when one is loaded.
 * xUnit builds a new class instance per test, so each test starts from its own fresh world,
 * simulation and id provider. Active, Place and the world's own spawn methods set up the
 * situations; the pools and world arrays are checked afterwards.
 */
using System.Linq;
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;
using Elbevo.Game;
using Elbevo.Networking;
using Elbevo.Networking.Sessions;
using UnityEngine;
using Xunit;
using Vec3 = System.Numerics.Vector3;

namespace Elbevo.Tests
{
    public class PlayingTests
    {
        [Fact]
        public void PlayingMovesTheActiveBuddyAlongTheCameraAndSwitchesBuddyAndTask()
        {
            Harness.Boot("GameScene");
            Harness.Do("press space");
            Harness.Do("click localGameButton");
            Harness.Do("trigger SwitchTask");
            Harness.Do("trigger SwitchBuddy");
            Harness.Frames(2);
            // After switching task and buddy, the last GUI label reads "Pistole" and label 1
            // carries the "<-" marker.
            Assert.Equal("Pistole", GUI.labels.Last().text);
            Assert.EndsWith("<-", GUI.labels[1].text);

            // The buddy second from the left on x is the one controlled after the switch.
            var buddy = ObjectPool.Instance.BuddyPool.GetAllActive().Select(b => b.obj).OrderBy(b => b.transform.position.x).ElementAt(1);
            var start = buddy.transform.position;
            Harness.Do("hold Move 0 1");
            Harness.Frames(60);
            // Sixty frames of 1/60 s moving up advance z by 4 units, checked to whole units.
            Assert.Equal(4, buddy.transform.position.z - start.z, 0);
            Assert.True((buddy.transform.position - Camera.main.transform.position).normalized.z > 0.5f);

            // Turned right by 45 degrees, "up" walks away from the camera along its new yaw.
            Harness.Do("hold Move 0 0");
            Harness.Do("trigger RotateCamRight");
            Harness.Frames(120);
            // 120 frames give the rotation time to settle at a 45° yaw.
            Assert.Equal(45, Camera.main.transform.eulerAngles.y, 0);
            start = buddy.transform.position;
            Harness.Do("hold Move 0 1");
            Harness.Frames(30);
            var walked = buddy.transform.position - start;
            // At a 45° yaw the forward direction has equal x and z parts, so the walked x and z
            // agree to one decimal.
            Assert.Equal(walked.x, walked.z, 1);
        }

        /// <summary>
        /// The simulation is built with a callback that does nothing.
        /// </summary>
        private readonly Simulation _simulation = new(_ => { });
        private readonly LocalIdProvider _ids = new();
        private World _world = WorldFactory.Build("test", 2, 2);

        /// <summary>
        /// Steps the local world a number of ticks with player 1's intent, and draws it.
        /// </summary>
        private World Step(Intent intent, int ticks = 1)
        {
            for (var i = 0; i < ticks; i++)
            {
                // Like the session loop, each tick works on a clone at the next tick number, and
                // the intent is stamped with it.
                _world = _world.Clone(_world._tick + 1);
                intent._tick = _world._tick;
                SimulationStep.Run(_simulation, _ids, 1, _world, intent);
                // Without a loaded WorldRenderer, Step still simulates and just skips the drawing.
                var renderer = Harness.Find("WorldRenderer")?.GetComponent<WorldRenderer>();
                renderer?.ApplyWorld(_world);
                renderer?.ExecuteOwnEvents(_world, 1);
                // Only move and attack carry over to later ticks, while carry, switchTask, action
                // and look apply on the first tick only. For example, Step(new Intent { _attack =
                // true }, 10) holds fire for all ten ticks.
                intent = new Intent { _move = intent._move, _attack = intent._attack };
            }

            return _world;
        }

        private BuddyState Active()
        {
            // The active buddy is base 1's buddy at _activeBuddyIndex.
            _world.GetBaseById(1, out var baseState);
            _world.GetBuddyById(baseState._buddyIds[baseState._activeBuddyIndex], out var buddy);
            return buddy;
        }

        private void Place(byte buddyId, Vec3 position)
        {
            // Place writes straight into the world's buddy array at the buddy's index, which
            // throws if the id is absent.
            var index = Enumerable.Range(0, _world._buddyCount).First(i => _world._buddies[i]._id == buddyId);
            _world._buddies[index]._position = position;
        }

        [Fact]
        public void CarriedBoxDroppedInTheBaseBecomesItsOrderAndTheItemArmsTheBuddy()
        {
            Harness.Boot("GameScene");
            Harness.Find("WorldRenderer").GetComponent<WorldRenderer>().Init(_world);
            Step(new Intent { _switchTask = true });
            var home = Active()._position;
            // The buddy is placed one unit short of the box spawned at z = 13.
            Place(Active()._id, new Vec3(12, 2, 12));
            var boxId = _world.GetFreeId();
            _world.SpawnBox(boxId, new Vec3(12, 2, 13));
            Step(new Intent(), 10);
            Step(new Intent { _carry = true });
            var buddy = Active();
            _world.GetBoxById(boxId, out var box);
            // On pickup the box records its carrier, and its view is parented under the carrier's
            // visual.
            Assert.Equal(buddy._id, box._buddyId);
            var view = ObjectPool.Instance.BoxPool.GetById(boxId);
            Assert.Same(ObjectPool.Instance.BuddyPool.GetById(buddy._id).VisualObject.transform, view.transform.parent);

            Step(new Intent());
            // One step later the base's order is a pistol.
            Assert.Equal(BoxBuildType.Pistol, _world._bases[0]._boxOrderType);
            Place(buddy._id, home);
            // The other buddy stands off, so the item stays for this one.
            Place(_world._bases[0]._buddyIds[1], new Vec3(12, 2, 20));
            Step(new Intent());
            // Looking right with carry set drops the box at home. Sixty ticks later the box is
            // gone, the order is cleared and an item lies in the world.
            Step(new Intent { _look = new System.Numerics.Vector2(1, 0), _carry = true });
            Step(new Intent(), 60);
            Assert.Null(view.transform.parent);
            Assert.False(_world.GetBoxById(boxId, out _));
            Assert.Equal(BoxBuildType.None, _world._bases[0]._boxOrderType);
            var item = _world._items[0];
            Place(buddy._id, item._position);
            Step(new Intent());
            // Walking onto the item arms the buddy with a pistol and removes the item.
            Assert.Equal((WeaponType.Pistol, 0), (Active()._weaponType, _world._itemCount));
            Assert.True(Active()._ammo > 0);

            // A pistol shot draws a tracer and spends ammo; holding fire waits out the cooldown.
            var ammo = Active()._ammo;
            Step(new Intent { _attack = true }, 10);
            // Ten ticks of held fire spend exactly one round and leave one tracer.
            Assert.Equal(ammo - 1, Active()._ammo);
            Assert.Single(ObjectPool.Instance.HitScanPool.GetAllActive());
        }

        [Fact]
        public void RocketFliesDentsTheMapAndHurtsBuddiesNearItsImpact()
        {
            Harness.Boot("GameScene");
            var buddy = Active();
            var index = Enumerable.Range(0, _world._buddyCount).First(i => _world._buddies[i]._id == buddy._id);
            _world._buddies[index]._weaponType = WeaponType.Bazooka;
            _world._buddies[index]._ammo = 3;
            // The weapon is set before Init so the renderer starts from the armed buddy.
            Harness.Find("WorldRenderer").GetComponent<WorldRenderer>().Init(_world);
            Step(new Intent(), 5);
            Step(new Intent { _look = new System.Numerics.Vector2(1, 0), _attack = true });
            Assert.Equal(ProjectileType.Rocket, _world._projectiles[0]._projectileType);
            var projectile = ObjectPool.Instance.ProjectilePool.GetAllActive().Single().obj;
            // The height map is copied so that dents can be counted against it.
            var heights = (byte[,])_world._heightMap.Clone();

            Step(new Intent(), 90);
            Assert.Equal(0, _world._projectileCount);
            Assert.False(projectile.gameObject.activeSelf);
            Assert.NotNull(Harness.Find("Explosion(Clone)"));
            // Cell i of the 32 × 32 grid is [i / 32, i % 32]; for example, i = 33 is [1, 1].
            var dented = Enumerable.Range(0, 32 * 32).Count(i => _world._heightMap[i / 32, i % 32] < heights[i / 32, i % 32]);
            Assert.Equal(9, dented);
            // The single rocket spent one of the three rounds.
            Assert.Equal(2, Active()._ammo);
        }

        [Fact]
        public void TankCarriesItsRiderAndCrushesEnemies()
        {
            Harness.Boot("GameScene");
            var buddy = Active();
            var tankId = _world.GetFreeId();
            // The tank is spawned one unit to the right of the buddy.
            _world.SpawnVehicle(tankId, buddy._position + new Vec3(1, 0, 0), VehicleType.Tank);
            Harness.Find("WorldRenderer").GetComponent<WorldRenderer>().Init(_world);
            Step(new Intent(), 5);
            // Two steps with action (set on the first only) put the buddy in the tank, and its
            // view is attached to the tank's attach point.
            Step(new Intent { _action = true }, 2);
            Assert.Equal(tankId, Active()._vehicleId);
            var rider = ObjectPool.Instance.BuddyPool.GetById(buddy._id);
            Assert.Same(ObjectPool.Instance.VehiclePool.GetById(tankId).VisualObject.BuddyAttachPoint.transform, rider.transform.parent);

            var enemy = _world._buddies.First(b => b._baseId == 2);
            // The enemy is placed 2 units ahead of the tank on z.
            Place(enemy._id, _world._vehicles[0]._position + new Vec3(0, 0, 2));
            Step(new Intent { _move = new System.Numerics.Vector2(0, 1) }, 32);
            Assert.True(_world._vehicles[0]._position.Z > buddy._position.Z + 2);
            // Both the tank and its rider advance more than 2 units past the buddy's recorded
            // start.
            Assert.True(Active()._position.Z > buddy._position.Z + 2);
            Step(new Intent(), 70);
            Assert.False(_world.GetBuddyById(enemy._id, out _));
            _world.GetBaseById(2, out var enemyBase);
            // The crushed enemy is gone from the world and from its base's buddy list.
            Assert.DoesNotContain(enemy._id, enemyBase._buddyIds);

            // Moved straight into another tank, the rider leaves the first one's attach point.
            var otherTankId = _world.GetFreeId();
            _world.SpawnVehicle(otherTankId, _world._vehicles[0]._position + new Vec3(0, 0, 5), VehicleType.Tank);
            // One step lets the renderer pick up the new tank before the rider's vehicle id is
            // switched to it.
            Step(new Intent());
            _world._buddies[Enumerable.Range(0, _world._buddyCount).First(i => _world._buddies[i]._id == buddy._id)]._vehicleId = otherTankId;
            Step(new Intent());
            Assert.Same(ObjectPool.Instance.VehiclePool.GetById(otherTankId).VisualObject.BuddyAttachPoint.transform, rider.transform.parent);

            Step(new Intent { _action = true }, 2);
            Assert.Equal(0, Active()._vehicleId);
            // Action leaves the tank: the vehicle id returns to 0 and the rider's view is
            // detached.
            Assert.Null(rider.transform.parent);
        }
    }
}
