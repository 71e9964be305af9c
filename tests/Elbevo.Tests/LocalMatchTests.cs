/*
 * Starts a local two-player match from GameScene and inspects it: pooled views, GUI labels, camera
 * framing, the controller's 1024-slot ring of World states, and how IntentBuilder latches presses.
 * GameSessionController's private _tickDriver and _stateData are read by reflection. LocalWorld
 * maps the newest tick onto ring slot tick % 1024.
 */
using System.Linq;
using System.Reflection;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;
using Elbevo.Game;
using Elbevo.Networking;
using Elbevo.Networking.Sessions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Elbevo.Tests
{
    public class LocalMatchTests
    {
        /// <summary>
        /// GameScene opened first: a device joins, the local game button starts a two-player match.
        /// </summary>
        private static GameSessionController StartLocalMatch()
        {
            Harness.Boot("GameScene");
            Harness.Do("press space");
            Harness.Frames(1);
            // The ipPort field shows that the connect menu is up before the local game button is
            // clicked.
            Assert.Contains("control: field ipPort", Harness.Show());
            Harness.Do("click localGameButton");
            return Harness.Find("GameSessionController").GetComponent<GameSessionController>();
        }

        [Fact]
        public void LocalMatchBuildsTheWorldAndTicks()
        {
            StartLocalMatch();
            Harness.Frames(60);

            var pool = ObjectPool.Instance;
            // A two-player match yields two active bases and four active buddies.
            Assert.Equal(2, pool.BasePool.GetAllActive().Count);
            var buddies = pool.BuddyPool.GetAllActive();
            Assert.Equal(4, buddies.Count);
            // Colours come from the first grandchild's renderer. Distinct and then ordering by the
            // blue channel must give exactly red, then blue.
            var colors = buddies.Select(b => b.obj.transform.GetChild(0).GetChild(0).GetComponent<SkinnedMeshRenderer>().material.color).Distinct();
            Assert.Equal(new[] { Color.red, Color.blue }, colors.OrderBy(c => c.b));
            Assert.Contains("mesh 1985 vertices", Harness.Show());
            // Two health labels starting at 100.
            Assert.Equal(2, GUI.labels.Count(l => l.text.StartsWith("Health: 100")));
            Assert.Contains(GUI.labels, l => l.text == "Kein Bauauftrag");

            // The camera keeps the active buddy of player 1 in view.
            var active = pool.BuddyPool.GetAllActive().First(b => b.id == LocalWorld(out _)._bases[0]._buddyIds[0]).obj;
            var toBuddy = active.transform.position - Camera.main.transform.position;
            // For unit vectors, |a - b| = 2 sin(θ/2), so a difference under 0.05 means the camera
            // points within about 2.9° of the buddy.
            Assert.True((toBuddy.normalized - Camera.main.transform.forward).magnitude < 0.05f);
        }

        [Fact]
        public void TickRingKeepsEachTickInItsSlotPastTheWrap()
        {
            var controller = StartLocalMatch();
            // About 1180 ticks: the 1024-slot ring has wrapped.
            Harness.Frames(1100);

            var world = LocalWorld(out var tick);
            // Past tick 1024 the ring has reused slots.
            Assert.True(tick > 1024);
            // The newest stored world carries the same tick the driver reports.
            Assert.Equal(tick, world._tick);
            var ring = (World[])typeof(GameSessionController).GetField("_stateData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            Assert.Equal(tick - 1, ring[(tick - 1) % 1024]._tick);
            // The ring holds ticks tick - 1023 to tick. For tick = 1180, slot 156 holds 1180, slot
            // 155 holds 1179, and slot (1181 % 1024) = 157 holds 157 = 1180 - 1023.
            Assert.Equal(tick - 1023, ring[(tick + 1) % 1024]._tick);
        }

        [Fact]
        public void IntentsLatchPressesUntilTheNextTick()
        {
            StartLocalMatch();
            var builder = new IntentBuilder();
            var world = LocalWorld(out _);
            // The builder reads the first PlayerInput device as player 1.
            builder.Init(PlayerInput.all[0], 1);
            Harness.Do("trigger Carry");
            Harness.Do("trigger SwitchTask");
            // Triggers are one-shot presses, while hold keeps Move at (0, 1) until changed.
            Harness.Do("hold Move 0 1");

            var first = builder.CollectInput(world, Camera.main);
            // Two collects with no frame between them show the presses being consumed by the
            // first.
            var second = builder.CollectInput(world, Camera.main);
            builder.UnregisterEvents();

            Assert.True(first._carry && first._switchTask);
            Assert.False(second._carry || second._switchTask);
            // Held input is read afresh each tick, turned by the camera's yaw.
            Assert.Equal(first._move, second._move);
            // Rotating by the camera's yaw keeps the held move at length 1, checked to three
            // decimals.
            Assert.Equal(1, first._move.Length(), 3);
        }

        /// <summary>
        /// The world of the newest tick, as the controller's ring holds it.
        /// </summary>
        private static World LocalWorld(out int tick)
        {
            var controller = Harness.Find("GameSessionController").GetComponent<GameSessionController>();
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var driver = (Core.Simulation.TickDriver)typeof(GameSessionController).GetField("_tickDriver", flags).GetValue(controller);
            var ring = (World[])typeof(GameSessionController).GetField("_stateData", flags).GetValue(controller);
            // The driver's CurrentTick is one past the newest stored world, which sits in slot
            // tick % 1024.
            tick = driver.CurrentTick - 1;
            return ring[tick % 1024];
        }
    }
}
