/*
 * Runs a client-side predicted game session against a server. Begin registers message handlers and
 * connects. Hello and game-init messages set the local id and id provider; game-init also builds
 * the world and a Simulation and reports ready, and Go raises Started. Server state snapshots are
 * queued, and in PreTick the newest one older than the client tick is compared against the
 * predicted world in the 1024-slot state ring, resimulating forward on mismatch; PostTick sends
 * the latest inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.MathTypes;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking;
using Elbevo.Core.Networking.Types.Game;
using Elbevo.Core.Networking.Types.Lobby;
using Elbevo.Core.Networking.Types.Types;
using Elbevo.Core.Simulation;
using Elbevo.Game;
using Elbevo.Services.Interfaces;
using UnityEngine;

namespace Elbevo.Networking.Sessions
{
    public class NetworkedGameSession: IGameSession
    {
        private readonly NetworkManager _networkManager;
        private readonly IConnectionInfoProvider _connectionInfoProvider;
        private readonly TickDriver _tickDriver;
        /// <summary>
        /// Ring buffers indexed by tick % 1024; slot (tick + 1023) % 1024 is the previous tick, so
        /// tick 0 looks back to slot 1023 without a negative index.
        /// </summary>
        private readonly World[] _stateData;
        private readonly Intent[] _inputData;
        private readonly WorldRenderer _worldRenderer;

        private Simulation _simulation;

        public NetworkedGameSession(
            NetworkManager networkManager,
            IConnectionInfoProvider connectionInfoProvider,
            TickDriver tickDriver,
            World[] stateData,
            Intent[] inputData,
            WorldRenderer worldRenderer)
        {
            _networkManager = networkManager;
            _connectionInfoProvider = connectionInfoProvider;
            _tickDriver = tickDriver;
            _stateData = stateData;
            _inputData = inputData;
            _worldRenderer = worldRenderer;
        }

        public IIdProvider IdProvider { get; private set; }
        public int LocalPlayerId { get; private set; }

        public event Action<World, int> WorldInitialized;
        public event Action Started;
        public event Action HelloReceived;


        /// <summary>
        /// Filled by HandleBroadcastGameState and drained by Reconcile.
        /// </summary>
        private readonly List<BroadcastGameStateMessage> _unreconciledSnapshots = new List<BroadcastGameStateMessage>();

        /// <summary>
        /// Stays -1 until a hello or game-init message supplies the server-assigned id.
        /// </summary>
        private int _id = -1;

        public void Begin()
        {
            // All handlers are registered before Connect so they exist when the first messages
            // arrive.
            _networkManager.Register<SendHelloMessage>(
                MessageType.SendHello,
                HandleHelloMessage
            );

            _networkManager.Register<SendPlayerJoinedMessage>(
                MessageType.SendPlayerJoined,
                HandlePlayerJoinedMessage
            );

            _networkManager.Register<SendPlayerLeftMessage>(
                MessageType.SendPlayerLeft,
                HandlePlayerLeftMessage
            );

            _networkManager.Register<SendGameInitMessage>(
                MessageType.SendGameInit,
                HandleGameInitMessage
            );

            _networkManager.Register<GoMessage>(
                MessageType.Go,
                HandleGoMessage
            );

            _networkManager.Register<BroadcastGameStateMessage>(
                MessageType.BroadcastGameState,
                HandleBroadcastGameState
            );

            var serverInfo = _connectionInfoProvider.GetGameServerInfo();

            _networkManager.Connect(
                serverInfo.Ip,
                serverInfo.Port
            );
        }

        private void HandleHelloMessage(int id, SendHelloMessage message)
        {

            // Replaces the shared player list with a copy of the lobby's players; join and leave
            // messages later edit this list.
            MatchData.Instance.PlayerData = new List<PlayerData>(message.LobbyData.Players);
            _id = message.Id;
            IdProvider = new NetworkIdProvider(_id);
            Debug.Log("Hello Handled " + _id);
            HelloReceived?.Invoke();
        }

        private void HandlePlayerJoinedMessage(int id, SendPlayerJoinedMessage message)
        {
            MatchData.Instance.PlayerData.Add(message.PlayerData);
        }

        private void HandlePlayerLeftMessage(int id, SendPlayerLeftMessage message)
        {
            MatchData.Instance.PlayerData.RemoveAll(n => n.Id == message.Id);
        }


        private void HandleGameInitMessage(int id, SendGameInitMessage message)
        {
            // Sets the id again here, and only this handler sets LocalPlayerId, which stepping and
            // reconciliation use.
            _id = message.Id;
            LocalPlayerId = _id;
            IdProvider = new NetworkIdProvider(_id);
            var startPositions = message.PlayerData.Select(m=>m._startPosition).ToArray();
            // The player count is the number of start positions sent, not the size of the lobby
            // list.
            var world = WorldFactory.Build(message.MapName, startPositions.Length, message.StartBuddies);
            _simulation = new Simulation(Debug.Log, true, 64);
            WorldInitialized?.Invoke(world, LocalPlayerId);
            // Ready is reported only after WorldInitialized subscribers have run.
            _networkManager.SendToServer(new NotifyIsReadyMessage());

        }

        private void HandleGoMessage(int id, GoMessage message)
        {
            Debug.Log("Go received");
            Started?.Invoke();
        }

        private void HandleBroadcastGameState(int id, BroadcastGameStateMessage message)
        {
            // A zero timestamp skips drift correction; otherwise the tick driver receives the
            // server tick and the difference between this client's level time and the message
            // timestamp.
            if (message.TimeStamp != default)
            {
                _tickDriver.DriftTick(message.Tick, Time.timeSinceLevelLoad - message.TimeStamp);
            }

            _unreconciledSnapshots.Add(message);
        }

        /// <summary>
        /// Steps the given world in place with the session's simulation, id provider and local
        /// player id.
        /// </summary>
        public void DoStep(World world, Intent input) => SimulationStep.Run(
                    _simulation,
                    IdProvider,
                    LocalPlayerId,
                    world,
                    input
                );

        public void PreTick(int tick)
        {
           Reconcile(tick);
        }

        public void PostTick(int tick)
        {
            SendInputToServer(tick);
        }

        private void SendInputToServer(int tick)
        {
            List<Intent> data = new List<Intent>();
            // Sends the intents of the last four ticks, not only the current one: for tick 10
            // these are slots 7, 8, 9 and 10. Entries with a negative _tick are left out.
            for (int i = 0; i < 4; i++)
            {
                var intent = _inputData[(tick + 1021+i)%1024];
                if (intent._tick >= 0) data.Add(intent);
            }

            _networkManager.SendToServer(new ReplicateData(data, Time.timeSinceLevelLoad));
        }

        private void Resim(int tick)
        {
            // Rebuilds one tick from the already corrected previous slot, so Resim must run in
            // ascending tick order.
            var before = _stateData[(tick + 1023) % 1024];
            var after = before.Clone(tick);
            var input = _inputData[tick % 1024];
            DoStep(after, input);
            _stateData[tick % 1024] = after;
        }

        private void Reconcile(int clientTick)
        {

            // Only snapshots strictly before the client tick can be compared, since the current
            // tick's slot has not been stepped yet.
            var relevantSnapshots = _unreconciledSnapshots.Where(n => n.Tick < clientTick).ToList();
            if (!relevantSnapshots.Any()) return;
            // Only the newest such snapshot is used; older ones are dropped at the end without
            // being applied.
            var last = relevantSnapshots.OrderBy(n => n.Tick).Last();
            var serverTick = last.Tick;
            var gameState = last.GameState;
            // The snapshot is a delta, so it is applied to a clone of the world one tick before
            // it, giving the server's view of serverTick. This relies on serverTick being within
            // the last 1024 ticks.
            var serverWorldClone = _stateData[(serverTick + 1023)%1024].Clone(serverTick);
            serverWorldClone.ApplyDeltaSnapshot(gameState);
            var world = _stateData[serverTick % 1024];
            world.ConfirmPredictedSpawns(serverWorldClone);

            _worldRenderer.ConfirmPredictions(serverWorldClone, LocalPlayerId);
            _worldRenderer.ExecuteOtherEvents(serverWorldClone, LocalPlayerId);
            // Runs before the comparison, so the serverTick slot is checked after this update.
            for (int t = serverTick; t < clientTick; t++)
            {
                _stateData[t%1024].ApplyUnpredicted(gameState, (byte)LocalPlayerId);
            }

            // On mismatch the server world replaces the slot and ticks serverTick+1 to
            // clientTick-1 are replayed; with server tick 100 and client tick 104, this resims
            // 101, 102 and 103.
            if (IsDifferent(world, serverWorldClone))
            { 
                Debug.Log("Resimming");
               _stateData[serverTick % 1024] = serverWorldClone;
               for (int j = serverTick + 1; j < clientTick; j++)
               {
                   Resim(j);
               }
            }

            // Removes every snapshot up to serverTick; later ones stay for the next call.
            _unreconciledSnapshots.RemoveAll(s => s.Tick <= serverTick);
        }

        /// <summary>
        /// Counts are compared first, so the element loops only index entities both worlds hold.
        /// </summary>
        private bool IsDifferent(World world1, World world2)
        {
            if (world1._baseCount != world2._baseCount)
            {
                Debug.LogWarning("baseCount different");
                return true;
            }

            if (world1._boxCount != world2._boxCount)
            {
                Debug.LogWarning("boxCount different");
                return true;
            }

            if (world1._buddyCount != world2._buddyCount)
                return true;
            if (world1._itemCount != world2._itemCount)
                return true;
            if (world1._vehicleCount != world2._vehicleCount)
                return true;
            // Extra predicted projectiles are tolerated: with 5 predicted and 3 from the server,
            // only the first 3 are compared below. Fewer predicted than the server counts as
            // different.
            if (world1._projectileCount < world2._projectileCount)
            {
                Debug.LogWarning("projectileCount different");
                return true;
            }
            for (int i = 0; i < world1._baseCount; i++)
            {
                if (world1._bases[i].IsDifferent(world2._bases[i]))
                {
                    Debug.LogWarning($"Tick {world1._tick} Base {i} is different" +
                                     world1._bases[i]._activeBuddyIndex+" " + String.Join(',',world1._bases[i]._slots)+" "+
                                     world2._bases[i]._activeBuddyIndex+" " + String.Join(',',world2._bases[i]._slots));
                    return true;
                }
            }
            for (int i = 0; i < world1._boxCount; i++)
            {
                if (world1._boxes[i].IsDifferent(world2._boxes[i]))
                {
                    Debug.LogWarning($"Box {i} is different"+world1._boxes[i]._position+" "+world2._boxes[i]._position);
                    return true;
                }
            }
            for (int i = 0; i < world1._buddyCount; i++)
            {
                if (world1._buddies[i].IsDifferent(world2._buddies[i]))
                {
                    Debug.Log($"Buddy {i} is different"+world1._buddies[i]._yaw+" "+world2._buddies[i]._yaw); 
                    return true;
                }
            }
            for (int i = 0; i < world1._itemCount; i++)
            {
                if (world1._items[i].IsDifferent(world2._items[i]))
                    return true;
            }
            for (int i = 0; i < world1._vehicleCount; i++)
            {
                if (world1._vehicles[i].IsDifferent(world2._vehicles[i]))
                    return true;
            }
            for (int i = 0; i < world2._projectileCount; i++)
            {
                if (world1._projectiles[i].IsDifferent(world2._projectiles[i]))
                {
                    Debug.LogWarning("Projectile Different -> resimming...");
                    return true;
                }
            }

            return false;
        }
    }
}
