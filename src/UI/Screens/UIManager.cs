/*
 * Connects the menu screens to the lobby client. ScreenManager's UnityEvents start async lobby
 * calls whose outcome decides which panels show. Lobby client events hand their UI work to
 * UnityMainThreadDispatcher instead of touching ScreenManager directly. Startup shows the loading
 * screen, then the input prompt once services connect, then the main menu once input connects. A
 * game allocation stores the server address and swaps MainMenu for GameScene, and OnDestroy
 * removes every subscription made in Awake.
 */
using System;
using Elbevo.Services;
using Elbevo.Services.Interfaces;
using Elbevo.Services.Models;
using Reflex.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Elbevo.UI.Screens
{
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned in the inspector, because Awake dereferences its events straight away.
        /// </summary>
        [SerializeField] private ScreenManager screenManager;
        [SerializeField] private TextMeshProUGUI inputText;

        [Inject] private ILobbyClient _lobbyClient;
        [Inject] private IInputHandler _inputHandler;
        /// <summary>
        /// Receives the allocated server address in the OnGameAllocated handler.
        /// </summary>
        [Inject] private IConnectionInfoProvider _currentGameServer;

        /// <summary>
        /// The lobby event handlers, kept so OnDestroy can remove them from the lobby client, which
        /// outlives this scene.
        /// </summary>
        private Action<LobbyStateDto> _onPlayerJoined;
        private Action<LobbyStateDto> _onPlayerLeft;
        private Action<LobbyStateDto> _onLobbyCreated;
        private Action _onHostStarted;
        private Action<GameServerInfo> _onGameAllocated;

        private void Awake()
        {
            screenManager.onHostClicked.AddListener(OnHostClicked);
            screenManager.onLobbiesClicked.AddListener(OnShowOpenGamesClicked);
            screenManager.onCloseLobbies.AddListener(OnCloseLobbiesClicked);
            screenManager.onJoinClicked.AddListener(OnJoinClicked);
            screenManager.onLeaveCurrentLobbyClicked.AddListener(OnLeaveCurrentLobbyClicked);
            screenManager.onStartGameClicked.AddListener(OnStartGameClicked);

            _lobbyClient.OnConnectedToServices += OnConnectedToServices;
            _inputHandler.OnInputConnected += OnInputConnected;

            RegisterLobbyEvents();
        }

        /// <summary>
        /// These handlers are async void so they can be UnityEvent listeners, and each catches and
        /// logs its own exceptions. Panels switch only if JoinLobby completes without throwing; on
        /// failure the browser stays open.
        /// </summary>
        private async void OnJoinClicked(Guid lobbyId)
        {
            try
            {
                await _lobbyClient.JoinLobby(lobbyId);
                screenManager.ShowLobbies(false);
                screenManager.ShowCurrentLobby(CurrentLobbyConfig.Join);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        private async void OnStartGameClicked()
        {
            try
            {
                // This handler changes no panels. The HostStarted layout is applied only from the
                // OnHostStarted event.
                await _lobbyClient.StartGame();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        private async void OnLeaveCurrentLobbyClicked()
        {
            try
            {
                await _lobbyClient.LeaveLobby();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            finally
            {
                // Runs in the finally block, so the lobby panel closes and its player list empties
                // even when LeaveLobby throws.
                screenManager.ShowCurrentLobby(CurrentLobbyConfig.None);
                screenManager.UpdateCurrentLobby(null);
            }
        }

        private void Start()
        {
            // The loading screen stays up until OnConnectedToServices hides it.
            screenManager.ShowLoadingScreen(true);
        }

        private void OnDestroy()
        {
            screenManager.onHostClicked.RemoveListener(OnHostClicked);
            screenManager.onLobbiesClicked.RemoveListener(OnShowOpenGamesClicked);
            screenManager.onCloseLobbies.RemoveListener(OnCloseLobbiesClicked);
            screenManager.onJoinClicked.RemoveListener(OnJoinClicked);
            screenManager.onLeaveCurrentLobbyClicked.RemoveListener(OnLeaveCurrentLobbyClicked);
            screenManager.onStartGameClicked.RemoveListener(OnStartGameClicked);

            _inputHandler.OnInputConnected -= OnInputConnected;
            _lobbyClient.OnConnectedToServices -= OnConnectedToServices;
            _lobbyClient.OnPlayerJoined -= _onPlayerJoined;
            _lobbyClient.OnPlayerLeft -= _onPlayerLeft;
            _lobbyClient.OnLobbyCreated -= _onLobbyCreated;
            _lobbyClient.OnHostStarted -= _onHostStarted;
            _lobbyClient.OnGameAllocated -= _onGameAllocated;
        }

        private async void OnHostClicked()
        {
            try
            {
                await _lobbyClient.CreateLobby();
                // The Host layout appears only after CreateLobby returns; the OnLobbyCreated event
                // fills the player list.
                screenManager.ShowCurrentLobby(CurrentLobbyConfig.Host);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        private async void OnShowOpenGamesClicked()
        {
            // Opens the panel and blanks it with null first, so old rows don't show while
            // GetLobbyList is awaited. If the call fails, the list stays empty.
            screenManager.ShowLobbies(true);
            screenManager.SetLobbyList(null);
            try
            {
                var result = await _lobbyClient.GetLobbyList();
                screenManager.SetLobbyList(result);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        private void OnCloseLobbiesClicked()
        {
            screenManager.ShowLobbies(false);
        }

        /// <summary>
        /// Second startup step: once input connects, the prompt is hidden and the main menu shown.
        /// </summary>
        private void OnInputConnected()
        {
            inputText.gameObject.SetActive(false);
            screenManager.ShowMainMenu(true);
        }

        private void OnConnectedToServices()
        {
            // First startup step: the loading screen gives way to the input prompt, and the
            // handler is told to accept input.
            screenManager.ShowLoadingScreen(false);

            inputText.gameObject.SetActive(true);
            _inputHandler.SetAcceptInput(true);
        }

        private void RegisterLobbyEvents()
        {
            // Each handler only enqueues its UI work, which runs later in the dispatcher's Update.
            // UnityMainThreadDispatcher.Instance must be set by the time an event fires, or the
            // handler throws.
            _lobbyClient.OnPlayerJoined += _onPlayerJoined = (lobbyState) =>
            {
                UnityMainThreadDispatcher.Instance.Enqueue(()=>
                {
                    screenManager.UpdateCurrentLobby(lobbyState);
                });
            };
            _lobbyClient.OnPlayerLeft += _onPlayerLeft = (lobbyState) =>
            {
                UnityMainThreadDispatcher.Instance.Enqueue(()=>
                {
                    screenManager.UpdateCurrentLobby(lobbyState);
                });
            };
            _lobbyClient.OnLobbyCreated += _onLobbyCreated = (lobbyState) => 
            {
                UnityMainThreadDispatcher.Instance.Enqueue(() =>
                {
                    screenManager.UpdateCurrentLobby(lobbyState);
                });
            };
            _lobbyClient.OnHostStarted += _onHostStarted = () =>
            {
                UnityMainThreadDispatcher.Instance.Enqueue(() =>
                {
                    screenManager.ShowCurrentLobby(CurrentLobbyConfig.HostStarted);
                });
            };
            _lobbyClient.OnGameAllocated += _onGameAllocated = (serverInfo) =>
            {
                // The address is stored and logged on the calling thread before the scene swap is
                // queued, so it is in place before GameScene loads.
                _currentGameServer.SetGameServerInfo(serverInfo);
                Debug.Log($"{serverInfo.Ip}:{serverInfo.Port}");
                UnityMainThreadDispatcher.Instance.Enqueue(()=>
                {
                    // Additive loading leaves every other loaded scene in place, so only MainMenu
                    // is replaced by GameScene.
                    SceneManager.LoadScene("GameScene", LoadSceneMode.Additive); 
                    SceneManager.UnloadSceneAsync("MainMenu");
                });
            };
        }
    }
}
