using System;
using System.Threading.Tasks;
using Elbevo.Services.Models;

namespace Elbevo.Services.Interfaces
{
    /// <summary>
    /// Lobby service client: REST calls for lobby actions and hub events for lobby changes.
    /// </summary>
    public interface ILobbyClient
    {
        event Action<LobbyStateDto> OnPlayerJoined;
        event Action<LobbyStateDto> OnPlayerLeft;
        event Action<LobbyStateDto> OnLobbyCreated;
        event Action OnHostStarted;
        event Action<GameServerInfo> OnGameAllocated;
        event Action OnConnectedToServices;
        Task Init();
        Task Stop();
        Task<JoinResultDto> JoinLobby(Guid lobbyId);
        Task<LobbyListDto> GetLobbyList();
        Task<CreateResultDto> CreateLobby();
        Task<LeaveResultDto> LeaveLobby();
        Task<StartGameResult> StartGame();
    }
}
