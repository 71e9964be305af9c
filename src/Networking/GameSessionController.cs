/*
 * Drives a fixed-rate game loop in a Unity scene. A TickDriver built from tickRate calls OnTick
 * and PostTick. Each tick clones the previous world state, gathers the local player's intent, lets
 * the attached session advance the state, then stores and renders the result. Either a local or a
 * networked session can be attached: its WorldInitialized event seeds the history buffers and its
 * Started event sets the driver running. Two 1024-slot ring buffers indexed by tick modulo 1024
 * hold past states and intents; the networked session also receives them, and LateUpdate reads
 * them to refresh the HUD and camera.
 */
using System;
using System.Linq;
using Elbevo.Core.ECS;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking;
using Elbevo.Core.Networking.Types.Lobby;
using Elbevo.Core.Simulation;
using Elbevo.Game;
using Elbevo.Game.Utils;
using Elbevo.Networking.Sessions;
using Elbevo.Services.Interfaces;
using Elbevo.Services.Models;
using Reflex.Attributes;
using UnityEngine;

namespace Elbevo.Networking
{
    public class GameSessionController : MonoBehaviour
    {
        [Inject] private IConnectionInfoProvider _connectionInfoProvider;
        [Inject] private IInputHandler _inputHandler;
        [Inject] private IAudioManager _audioManager;
        [Inject] private NetworkManager _networkManager;

        [SerializeField] private int tickRate = 64;

        [SerializeField] private GameObject vCam;
        [SerializeField] private Camera cam;

        [SerializeField] private WorldRenderer worldRenderer;
        [SerializeField] private HUD hud;

        private TickDriver _tickDriver;
        /// <summary>
        /// Ring buffer of world states indexed by tick % 1024, so the state for tick 1030 lands in
        /// slot 6 and overwrites tick 6; the networked session is handed this same array.
        /// </summary>
        private readonly World[] _stateData = new World[1024];
        /// <summary>
        /// Intent history with the same indexing as _stateData; Init marks every slot with tick -1
        /// before play.
        /// </summary>
        private readonly Intent[] _inputData = new Intent[1024];

        private IGameSession _session;

        private IntentBuilder _intentBuilder;

        /// <summary>
        /// Stays zero until a session reports its world through Init, and LateUpdate treats zero as
        /// having no player yet.
        /// </summary>
        private int _localPlayerId;

        private bool _started;

        /// <summary>
        /// The driver is created here, before Start, so a networked session begun in Start can be
        /// given it; every handler added here is removed in OnDestroy.
        /// </summary>
        private void Awake()
        {
            _tickDriver = new TickDriver(tickRate);
            _tickDriver.OnTick += OnTick;
            _tickDriver.PostTick += PostTick;

            hud.connectButtonClick.AddListener(Connect);

            _intentBuilder = new IntentBuilder();
        }

        private void Start()
        {
            // A server already known to the provider starts the networked session at once, without
            // waiting for the connect button.
            if (_connectionInfoProvider.GetGameServerInfo() != null)
            {
                BeginNetworkedSession();
            }

            // With no player input yet, input acceptance is switched on, and OnInputConnected
            // reveals the address field once a device arrives.
            if (!_inputHandler.PlayerInput)
            {
                _inputHandler.OnInputConnected += OnInputConnected;
                _inputHandler.SetAcceptInput(true);
            }
            else
            {
                hud.HideDebugUi();
            }
        }

        private void OnInputConnectedLocal()
        {
            hud.ShowStartButton(true);
            hud.ShowInputDeviceText(false);
        }

        private void OnInputConnected()
        {
            hud.ShowIpPortInput(true);
            hud.ShowInputDeviceText(false);
        }

        private void Update()
        {
            // Incoming network traffic is polled before the driver runs this frame's ticks.
            _networkManager.Poll();
            _tickDriver.Update(Time.deltaTime);
        }

        private void LateUpdate()
        {
            // Skips until both a player id and the Started event exist, since the buffers are only
            // filled by Init.
            if (_localPlayerId == 0 || !_started) return;

            // Reads the slot before CurrentTick; for example, CurrentTick 0 wraps to slot 1023
            // instead of going negative.
            var state = _stateData[(_tickDriver.CurrentTick + 1024 - 1) % 1024];
            state.GetBaseById((byte)_localPlayerId, out var baseState);
            hud.BaseState = baseState;
            // Each buddy id maps to the matching buddy in the state, or to default when the id is
            // 0 or no buddy matches.
            hud.Buddies = baseState._buddyIds.Select(n => n != 0 ? state._buddies.FirstOrDefault(m => m._id == n) : default)
                .ToArray();
            // Index -1 means no active buddy, so the camera is cleared; otherwise the camera
            // follows that buddy and is told whether it sits in a vehicle (non-zero vehicle id).
            if (baseState._activeBuddyIndex != -1)
            {
                var activeBuddyId = baseState._buddyIds[baseState._activeBuddyIndex];
                state.GetBuddyById(activeBuddyId, out var buddyState);
                CameraManager.Instance.SetObservingBuddy(activeBuddyId, buddyState._vehicleId != 0);
            }
            else
            {
                CameraManager.Instance.SetObservingBuddy(null, false);
            }
        }


        private void OnDestroy()
        {
            _tickDriver.OnTick -= OnTick;
            _tickDriver.PostTick -= PostTick;

            _intentBuilder.UnregisterEvents();

            _inputHandler.OnInputConnected -= OnInputConnected;

            hud.connectButtonClick.RemoveListener(Connect);

            _networkManager.Disconnect();
        }

        public void StartGame()
        {
            _networkManager.SendToServer(new StartGameMessage());
        }

        /// <summary>
        /// Expects "host:port": the part after the first colon is parsed as the port. Input without
        /// a colon throws on split[1], and a non-numeric port throws from Convert.ToInt32.
        /// </summary>
        public void Connect(string ipPort)
        {
            Debug.Log("Connecting to " + ipPort);
            var split = ipPort.Split(':');
            _connectionInfoProvider.SetGameServerInfo(new GameServerInfo
            {
                Ip = split[0],
                Port = Convert.ToInt32(split[1])
            });
            BeginNetworkedSession();
        }

        /// <summary>
        /// The local session raises WorldInitialized and Started inside Begin, so it is attached
        /// before Begin is called.
        /// </summary>
        public void StartLocalGame()
        {
            hud.ShowStartButton(false);
            var session = new LocalGameSession();
            AttachSession(session);
            session.Begin();
        }

        private void BeginNetworkedSession()
        {
            // The networked session shares the driver and both history buffers with this
            // controller.
            var session =
                new NetworkedGameSession(_networkManager, _connectionInfoProvider, _tickDriver, _stateData, _inputData,
                    worldRenderer);
            session.HelloReceived += OnHelloReceived;
            AttachSession(session);
            session.Begin();
        }

        /// <summary>
        /// Subscribing before Begin is required because a session can raise these events
        /// synchronously from within Begin.
        /// </summary>
        private void AttachSession(IGameSession session)
        {
            _session = session;
            session.WorldInitialized += Init;
            session.Started += OnStarted;
        }

        private void OnHelloReceived()
        {
            hud.SwitchToStartButton();
        }

        private void OnStarted()
        {
            _tickDriver.SetRunning(true);
            _started = true;
        }

        /// <summary>
        /// Every slot of both buffers is seeded, so the first OnTick, which reads slot tick-1,
        /// finds the initial world.
        /// </summary>
        private void Init(World world, int playerId)
        {
            _localPlayerId = playerId;

            for (var t = 0; t < _stateData.Length; t++)
            {
                _stateData[t] = world;
                _inputData[t] = new Intent { _tick = -1 };
            }

            worldRenderer.Init(world);
            worldRenderer.ApplyWorld(world);
            // Input building needs the player id, so it is initialised after that id is stored.
            _intentBuilder.Init(_inputHandler.PlayerInput, _localPlayerId);
        }

        public void OnTick(int tick, float deltaTime)
        {
            _session.PreTick(tick);

            // Uses the same wrap as LateUpdate: tick 0 reads slot 1023.
            var previousState = _stateData[(tick + 1024 - 1) % 1024];
            var currentState = previousState.Clone(newTick: tick);
            // The intent is built against the fresh clone, before the session steps it.
            var intent = _intentBuilder.CollectInput(currentState, cam);

            _session.DoStep(currentState, intent);

            // State and intent are stored only after DoStep, so each slot holds the stepped result
            // for its tick.
            _inputData[tick % 1024] = intent;
            _stateData[tick % 1024] = currentState;
            worldRenderer.ApplyWorld(currentState);
            worldRenderer.ExecuteOwnEvents(currentState, _localPlayerId);
        }

        public void PostTick(int tick, float deltaTime)
        {
            _session.PostTick(tick);
        }
    }
}
