/*
 * Runs a lobby session over two channels. REST calls through the API client list, join, create,
 * leave and start lobbies, while a SignalR hub's server pushes are re-raised as C# events. Init
 * must run first, because it builds, wires and starts the hub connection used by join, create and
 * stop. Join and create go over HTTP first and enter the hub's lobby only after the server reports
 * success.
 */
namespace Elbevo.Services.Implementations.Local
{
    using Microsoft.AspNetCore.SignalR.Client;
    using Elbevo.Services.Exceptions;
    using Elbevo.Services.Interfaces;
    using Elbevo.Services.Models;
    using System;
    using System.Threading.Tasks;
    using UnityEngine;

    public class LobbyClient : ILobbyClient
    {
        private readonly IPlatformApiClient _platformApiClient;
        private readonly IApiClient _apiClient;
        private readonly string _baseUrl;
        private HubConnection _hubConnection;

        public event Action<LobbyStateDto> OnPlayerJoined;
        public event Action<LobbyStateDto> OnPlayerLeft;
        public event Action<LobbyStateDto> OnLobbyCreated;
        public event Action OnHostStarted;
        public event Action<GameServerInfo> OnGameAllocated;
        public event Action OnConnectedToServices;

        public LobbyClient(
            string baseUrl,
            IPlatformApiClient platformApiClient,
            IApiClient apiClient)
        {
            _baseUrl = baseUrl;
            _platformApiClient = platformApiClient;
            _apiClient = apiClient;

        }

        /// <summary>
        /// Each hub message name maps to one event, and the null-conditional invoke drops a push
        /// silently when nothing is subscribed.
        /// </summary>
        private void RegisterHandlers()
        {
            _hubConnection.On<LobbyStateDto>("PlayerJoined", lobbyState =>
            {
                OnPlayerJoined?.Invoke(lobbyState);
            });

            _hubConnection.On<LobbyStateDto>("LobbyCreated", lobbyState =>
            {
                OnLobbyCreated?.Invoke(lobbyState);
            });

            _hubConnection.On<LobbyStateDto>("PlayerLeft", lobbyState =>
            {
                OnPlayerLeft?.Invoke(lobbyState);
            });

            _hubConnection.On("HostStarted", () =>
            {
                Debug.Log("Host started");
                OnHostStarted?.Invoke();
            });

            _hubConnection.On<GameServerInfo>("GameAllocated", gameServerInfo =>
            {
                Debug.Log($"{gameServerInfo.Ip}:{gameServerInfo.Port}");
                OnGameAllocated?.Invoke(gameServerInfo);
            });
        }

        public async Task Init()
        {
            _hubConnection = new HubConnectionBuilder()
                .WithUrl(_baseUrl, options =>
                {
                    // The token comes through a delegate, so a new one is requested whenever the
                    // connection negotiates, including automatic reconnects.
                    options.AccessTokenProvider = async () =>
                    {
                        return await _platformApiClient.GetAccessToken();
                    };
                })
                .WithAutomaticReconnect().Build();

            // Handlers are attached before StartAsync so that pushes sent right after connecting
            // are not missed.
            RegisterHandlers();

            await _hubConnection.StartAsync();

            // This fires only after StartAsync completes; if the start throws, the event is never
            // raised.
            OnConnectedToServices?.Invoke();
        }

        public async Task Stop()
        {
            await _hubConnection.StopAsync();
        }

        public async Task<JoinResultDto> JoinLobby(Guid lobbyId)
        {
            // ожидаем выполнения запроса и получения ответа
            var result = await _apiClient.Post<JoinResultDto>($"lobby/{lobbyId}/join");

            // A refused join throws with the server's message and skips the hub call, so the
            // connection never subscribes to that lobby.
            if (!result.Success)
            {
                throw new JoinLobbyException(result.Message); 
            }

            await _hubConnection.SendAsync("joinLobby", lobbyId.ToString());
            return result;
        }

        public async Task<LobbyListDto> GetLobbyList()
        {
            var result = await _apiClient.Get<LobbyListDto>("lobby/list");
            return result;
        }

        public async Task<CreateResultDto> CreateLobby()
        {
            var createResult = await _apiClient.Post<CreateResultDto>("lobby/create");

            if (!createResult.Success)
            {
                throw new CreateLobbyException(createResult.Message); 
            }

            // Unlike JoinLobby, this passes the create response's LobbyId field directly instead
            // of formatting a Guid.
            await _hubConnection.SendAsync("joinLobby", createResult.LobbyId);

            return createResult;
        }

        public async Task<LeaveResultDto> LeaveLobby()
        {
            // Leaving goes through the HTTP API only. The result is returned without a success
            // check, and the hub connection stays open.
            var result = await _apiClient.Post<LeaveResultDto>("lobby/leave");

            return result;
        }

        /// <summary>
        /// The API task is returned directly, so request errors surface at the caller's await with
        /// no success check here.
        /// </summary>
        public Task<StartGameResult> StartGame() 
            => _apiClient.Post<StartGameResult>("lobby/start");
    }
}
