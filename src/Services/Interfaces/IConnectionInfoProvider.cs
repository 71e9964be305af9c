using Elbevo.Services.Models;

namespace Elbevo.Services.Interfaces
{
    /// <summary>
    /// Keeps the allocated game server address between the menu and the game scene.
    /// </summary>
    public interface IConnectionInfoProvider
    {
        GameServerInfo GetGameServerInfo();
        void SetGameServerInfo(GameServerInfo gameServerInfo);
    }
}
