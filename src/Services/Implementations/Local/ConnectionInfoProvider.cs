/*
 * Holds the most recently set game server info; the getter returns the field's default until
 * SetGameServerInfo is called.
 */
namespace Elbevo.Services.Implementations.Local
{
    using Elbevo.Services.Interfaces;
    using Elbevo.Services.Models;

    public class ConnectionInfoProvider : IConnectionInfoProvider
    {
        private GameServerInfo _gameServerInfo;

        public GameServerInfo GetGameServerInfo() => _gameServerInfo;

        public void SetGameServerInfo(GameServerInfo gameServerInfo)
        {
            _gameServerInfo = gameServerInfo;
        }
    }
}
