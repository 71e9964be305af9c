using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking;
using Elbevo.Core.Networking.Types.Game;
using Elbevo.Core.Networking.Types.Lobby;
using Elbevo.Core.Simulation;
using Elbevo.Game;
using Elbevo.Networking.Sessions;
using Elbevo.Services.Implementations.Local;
using Elbevo.Services.Models;
using Xunit;

namespace Elbevo.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// A second player straight on the transport: it gets ready on game init and keeps the
        /// newest snapshot.
        /// </summary>
        private sealed class Peer
        {
            public readonly NetworkManager Network = new();
            public SendHelloMessage Hello;
            public BroadcastGameStateMessage Snapshot;

            /// <summary>
            /// Polls the transport, then tells whether the condition holds.
            /// </summary>
            public bool Has(Func<bool> condition)
            {
                // Polling first lets incoming messages update Hello and Snapshot before the
                // condition reads them.
                Network.Poll();
                return condition();
            }

            public Peer()
            {
                Network.Register<SendHelloMessage>(MessageType.SendHello, (_, m) => Hello = m);
                // Every game init is answered with a ready notice, so the peer takes part without
                // any input of its own.
                Network.Register<SendGameInitMessage>(MessageType.SendGameInit, (_, _) => Network.SendToServer(new NotifyIsReadyMessage()));
                Network.Register<BroadcastGameStateMessage>(MessageType.BroadcastGameState, (_, m) => Snapshot = m);
                Network.Connect("127.0.0.1", Harness.GamePort);
            }
        }

        [Fact]
        public void DirectConnectPlaysANetworkedMatch()
        {
            Harness.Boot("GameScene", withServer: true);
            Harness.Do("press space");
            Harness.Do("type ipPort abc");
            // "abc" has no port part. The click logs an IndexOutOfRangeException and leaves the
            // connect field on screen.
            Assert.Contains("Exception: System.IndexOutOfRangeException", Harness.Logged(() => Harness.Do("click connectButton")));
            Assert.Contains("control: field ipPort", Harness.Show());

            Harness.Do("type ipPort 127.0.0.1:" + Harness.GamePort);
            Harness.Do("click connectButton");
            var peer = new Peer();
            // Both sides must have reached the lobby stage: the peer has its hello and the program
            // shows the start button.
            Harness.Until(() => peer.Has(() => peer.Hello != null) && Harness.Show().Contains("control: button startButton"), "hello");
            Harness.Do("click startButton");
            // Two health labels show that the program is rendering the started match.
            Harness.Until(() => peer.Has(() => peer.Snapshot != null) && GUIHealth() == 2, "the match");

            Assert.Equal(2, ObjectPool.Instance.BasePool.GetAllActive().Count);
            Assert.Equal(4, ObjectPool.Instance.BuddyPool.GetAllActive().Count);
            var start = peer.Snapshot.GameState.Buddies[0]._position;
            Harness.Do("hold Move 0 1");
            // Holding up must move buddy 0 more than 2 units in z on the server.
            Harness.Until(() => peer.Has(() => peer.Snapshot.GameState.Buddies[0]._position.Z > start.Z + 2), "the buddy to move on the server");
            var view = ObjectPool.Instance.BuddyPool.GetById(peer.Snapshot.GameState.Buddies[0]._id);
            // The local view found by the server's buddy id must have moved as well.
            Assert.True(view.transform.position.z > start.Z + 2);
            peer.Network.Disconnect();
        }

        private static int GUIHealth() => UnityEngine.GUI.labels.Count(l => l.text.StartsWith("Health"));

        /// <summary>
        /// A networked session driven as the controller drives it, up to client tick 10.
        /// </summary>
        private static (NetworkedGameSession session, World[] states) PredictTenTicks()
        {
            Harness.Boot("GameScene");
            var states = new World[1024];
            // Both arrays use 1024 slots, indexed by tick % 1024 like the controller's ring.
            var inputs = new Intent[1024];
            var info = new ConnectionInfoProvider();
            info.SetGameServerInfo(new GameServerInfo { Ip = "127.0.0.1", Port = 1 });
            var renderer = Harness.Find("WorldRenderer").GetComponent<WorldRenderer>();
            var session = new NetworkedGameSession(new NetworkManager(), info, new TickDriver(64), states, inputs, renderer);
            // Every slot starts as the initial world, so tick 0 can clone slot (0 + 1023) % 1024 =
            // 1023. Later ticks clone their own previous slot.
            session.WorldInitialized += (world, _) => Array.Fill(states, world);
            // The handler is invoked directly with sender 0, mapping a two-player DebugMap start.
            Call(session, "HandleGameInitMessage", new SendGameInitMessage
            {
                Id = 1, MapName = "DebugMap", StartBuddies = 2,
                PlayerData = new List<PlayerStartData> { new(), new() }
            });
            for (var tick = 0; tick < 10; tick++)
            {
                session.PreTick(tick);
                // Each tick clones the previous slot at the new tick, steps it with an up move,
                // and stores it in the tick's slot.
                var world = states[(tick + 1023) % 1024].Clone(tick);
                inputs[tick] = new Intent { _tick = tick, _move = new System.Numerics.Vector2(0, 1) };
                session.DoStep(world, inputs[tick]);
                states[tick] = world;
            }

            return (session, states);
        }

        /// <summary>
        /// Private handlers take a leading int (passed as 0) and then the message.
        /// </summary>
        private static void Call(NetworkedGameSession session, string method, object message) =>
            typeof(NetworkedGameSession).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(session, new[] { 0, message });

        /// <summary>
        /// Builds a server snapshot from a stored world, lets the caller alter it, and stamps it
        /// with that world's tick.
        /// </summary>
        private static BroadcastGameStateMessage Snapshot(World world, Action<GameState> change)
        {
            var state = GameState.From(world);
            change(state);
            return new BroadcastGameStateMessage { Tick = world._tick, GameState = state };
        }

        [Fact]
        public void ReconcileAppliesOnlyTheNewestPastSnapshotAndResimulatesOnADifference()
        {
            var (session, states) = PredictTenTicks();
            var predicted = states[9]._buddies[0]._position;
            var other = states[5]._buddies[3]._position.X;
            // Tick 4 is older than the newest past snapshot, tick 10 is not past yet: neither is used.
            Call(session, "HandleBroadcastGameState", Snapshot(states[4], s => s.Buddies[0]._position.X += 5));
            Call(session, "HandleBroadcastGameState", Snapshot(states[6], s => s.Buddies[3]._position.X = 20));
            Call(session, "HandleBroadcastGameState", Snapshot(states[9].Clone(10), s => s.Buddies[0]._position.X += 5));

            // At PreTick(10) only the tick-6 snapshot is past and usable. Its buddy 0 matches the
            // prediction, so there is no resimulation and the prediction stays unchanged.
            var log = Harness.Logged(() => session.PreTick(10));
            Assert.DoesNotContain("Resimming", log);
            Assert.Equal(predicted, states[9]._buddies[0]._position);
            // Another player's data is written into every stored tick from the snapshot on.
            Assert.Equal(new[] { other, 20, 20, 20, 20 }, Enumerable.Range(5, 5).Select(t => states[t]._buddies[3]._position.X));

            // At PreTick(11) tick 10 is past. Its buddy 0 is 5 off, so the session resimulates,
            // and states[10] ends at predicted.X + 5.
            log = Harness.Logged(() => session.PreTick(11));
            Assert.Contains("Resimming", log);
            Assert.Equal(predicted.X + 5, states[10]._buddies[0]._position.X, 3);
        }
    }
}
