// Stand-in for the game server (not here): one match at a time over LiteNetLib, stepping the same
// World and Simulation as the client at 64 ticks a second and sending snapshots back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Elbevo.Core;
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events.SpawnEvents;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking;
using Elbevo.Core.Networking.Types.Game;
using Elbevo.Core.Networking.Types.Lobby;
using Elbevo.Core.Networking.Types.Types;
using Elbevo.Networking;
using Elbevo.Networking.Sessions;
using LiteNetLib;
using LiteNetLib.Utils;

namespace Elbevo.Server
{
    /// <summary>
    /// Players join until the match starts (at most four). StartGame builds the world and sends each
    /// player its game init; when all are ready, Go starts the ticks at 0. Tick t steps the world
    /// of tick t - 1 (the built world for tick 0), as the client's TickDriver does, and the snapshot
    /// of tick t is the world after that step. Everything runs on the server's own thread.
    /// </summary>
    public class GameServer
    {
        private const int MaxPlayers = 4;
        private const int TickRate = 64;
        private const string MapName = "DebugMap";
        private const byte StartBuddies = 2;

        private readonly string _address;
        private readonly int _port;
        private readonly EventBasedNetListener _listener = new();
        private readonly NetManager _manager;
        /// <summary>Connected players in join order.</summary>
        private readonly List<Player> _players = new();
        private readonly Stopwatch _clock = new();
        private readonly NetDataWriter _writer = new();
        private static readonly LocalIdProvider s_idProvider = new();

        /// <summary>Null until StartGame; set while a match is being set up or runs.</summary>
        private World _world;
        private Simulation _simulation;
        private bool _running;
        private int _nextTick;

        private class Player
        {
            public NetPeer Peer;
            public PlayerData Data;
            /// <summary>Intents by tick, as the ReplicateData messages bring them.</summary>
            public readonly Dictionary<int, Intent> Intents = new();
            public float TimeStamp;
        }

        public GameServer(string address, int port)
        {
            _address = address;
            _port = port;
            _manager = new NetManager(_listener) { IPv6Enabled = false };
            _listener.ConnectionRequestEvent += OnConnectionRequest;
            _listener.PeerDisconnectedEvent += OnDisconnected;
            _listener.NetworkReceiveEvent += OnReceive;
        }

        /// <summary>Binds the port and starts the server's thread.</summary>
        public void Start()
        {
            if (!_manager.Start(IPAddress.Parse(_address), IPAddress.IPv6None, _port))
            {
                Console.WriteLine($"Game server could not listen on {_address}:{_port}");
                return;
            }

            Console.WriteLine($"Game server listening on {_address}:{_port}");
            new Thread(Loop) { IsBackground = true, Name = "GameServer" }.Start();
        }

        private void Loop()
        {
            var stepTicks = Stopwatch.Frequency / TickRate;
            while (true)
            {
                _manager.PollEvents();
                while (_running && _clock.ElapsedTicks >= _nextTick * stepTicks)
                    Step(_nextTick++);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// A new player takes the lowest free id; a fifth, or anyone once the match is set up, is refused.
        /// </summary>
        private void OnConnectionRequest(ConnectionRequest request)
        {
            if (_players.Count >= MaxPlayers || _world != null)
            {
                request.Reject();
                return;
            }

            var peer = request.AcceptIfKey(CoreConstants.ConnectionKey);
            if (peer == null) return;

            var id = Enumerable.Range(1, MaxPlayers).First(i => _players.All(p => p.Data.Id != i));
            var player = new Player { Peer = peer, Data = new PlayerData { Id = id, Name = "Player " + id } };
            _players.Add(player);
            Console.WriteLine($"Game server: player {id} connected from {peer}");

            Send(peer, new SendHelloMessage
            {
                Id = id,
                LobbyData = new LobbyData { Players = _players.Select(p => p.Data).ToList() }
            });
            foreach (var other in _players.Where(p => p != player))
                Send(other.Peer, new SendPlayerJoinedMessage { PlayerData = player.Data });
        }

        /// <summary>The last player leaving ends the match, so the next players can start a new one.</summary>
        private void OnDisconnected(NetPeer peer, DisconnectInfo info)
        {
            var player = _players.FirstOrDefault(p => p.Peer == peer);
            if (player == null) return;

            _players.Remove(player);
            Console.WriteLine($"Game server: player {player.Data.Id} disconnected ({info.Reason})");
            foreach (var other in _players)
                Send(other.Peer, new SendPlayerLeftMessage { Id = player.Data.Id });

            if (_players.Count == 0)
            {
                _world = null;
                _running = false;
                _clock.Reset();
                Console.WriteLine("Game server: match ended");
            }
            else
            {
                GoIfAllReady();
            }
        }

        private void OnReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            var json = MessageCodec.Read(reader, out var type);
            reader.Recycle();
            var player = _players.FirstOrDefault(p => p.Peer == peer);
            if (player == null) return;

            switch (type)
            {
                case MessageType.StartGame:
                    StartGame();
                    break;
                case MessageType.NotifyIsReady:
                    player.Data.IsReady = true;
                    GoIfAllReady();
                    break;
                case MessageType.ReplicateData:
                    var data = MessageCodec.Deserialize<ReplicateData>(json);
                    player.TimeStamp = data.TimeStamp;
                    foreach (var intent in data.Intents)
                        player.Intents.TryAdd(intent._tick, intent);
                    break;
                default:
                    Console.WriteLine($"Game server: unexpected {type} from player {player.Data.Id}");
                    break;
            }
        }

        /// <summary>Players become 1..n in join order, the world is built and each gets its init.</summary>
        private void StartGame()
        {
            if (_world != null) return;

            for (var i = 0; i < _players.Count; i++)
            {
                _players[i].Data.Id = i + 1;
                _players[i].Data.IsReady = false;
                _players[i].Intents.Clear();
            }

            _world = WorldFactory.Build(MapName, _players.Count, StartBuddies);
            _simulation = new Simulation(Console.WriteLine, false, TickRate);
            var starts = _world._bases.Take(_world._baseCount)
                .Select(b => new PlayerStartData { _startPosition = b._centerPoint }).ToList();
            Console.WriteLine($"Game server: match starts with {_players.Count} players");

            foreach (var player in _players)
                Send(player.Peer, new SendGameInitMessage
                {
                    Id = player.Data.Id, PlayerData = starts, MapName = MapName, StartBuddies = StartBuddies
                });
        }

        private void GoIfAllReady()
        {
            if (_world == null || _running || !_players.All(p => p.Data.IsReady)) return;

            foreach (var player in _players)
                Send(player.Peer, new GoMessage());
            _running = true;
            _nextTick = 0;
            _clock.Restart();
            Console.WriteLine("Game server: go");
        }

        /// <summary>One tick in the client's step order, then a snapshot to everyone.</summary>
        private void Step(int tick)
        {
            var next = _world.Clone(tick);
            foreach (var player in _players)
                _simulation.Decide(next, (byte)player.Data.Id, IntentFor(player, tick));
            _simulation.BuildSensors(next);
            _simulation.System(next);
            ProcessSpawnsAndDespawns(next);
            _simulation.Simulate(next);
            _world = next;

            var state = GameState.From(next);
            foreach (var player in _players)
                Send(player.Peer, new BroadcastGameStateMessage
                {
                    Tick = tick, TimeStamp = player.TimeStamp, GameState = state
                });
        }

        /// <summary>
        /// The player's intent for the tick, else its latest older one without the one-shot presses
        /// (so a press is not repeated), else no input. Older intents are dropped.
        /// </summary>
        private static Intent IntentFor(Player player, int tick)
        {
            if (player.Intents.TryGetValue(tick, out var intent))
            {
                Forget(player, tick);
                return intent;
            }

            var older = player.Intents.Keys.Where(t => t < tick).DefaultIfEmpty(-1).Max();
            if (older < 0) return new Intent { _tick = tick };

            Forget(player, older);
            intent = player.Intents[older];
            intent._carry = intent._switchBuddy = intent._destroy = intent._action = intent._switchTask = false;
            return intent;
        }

        private static void Forget(Player player, int keepFrom)
        {
            foreach (var t in player.Intents.Keys.Where(t => t < keepFrom).ToList())
                player.Intents.Remove(t);
        }

        /// <summary>
        /// A projectile gets the PredictionId its owner's client predicts (the owner's 1st, 2nd, ...
        /// shot of the tick); every other spawn and despawn goes through the client's own
        /// LocalIdProvider.
        /// </summary>
        private static void ProcessSpawnsAndDespawns(World world)
        {
            var shots = new Dictionary<byte, byte>();
            foreach (var projectile in world._spawnEvents.OfType<ProjectileSpawnEvent>())
            {
                shots[projectile.OwnerId] = (byte)(shots.GetValueOrDefault(projectile.OwnerId) + 1);
                world.SpawnProjectile(world.GetFreeId(), projectile.Position, projectile.LinearVelocity,
                    projectile.Type, new PredictionId
                    {
                        _predictionId = shots[projectile.OwnerId], _tick = world._tick,
                        _ownerId = projectile.OwnerId
                    });
            }

            world._spawnEvents.RemoveAll(spawn => spawn is ProjectileSpawnEvent);
            s_idProvider.ProcessSpawnsAndDespawns(world);
        }

        private void Send(NetPeer peer, IMessage message)
        {
            _writer.Reset();
            MessageCodec.Write(_writer, message);
            peer.Send(_writer, DeliveryMethod.ReliableOrdered);
        }
    }
}
