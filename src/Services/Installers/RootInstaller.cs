/*
 * Registers the app's services in a Reflex container as eagerly resolved singletons. Plain types
 * are registered against their interfaces. The lobby and API clients use factories that resolve
 * the platform client and read the serialized services address when they run.
 */
namespace Elbevo.Services.Installers
{
    using Elbevo.Boot;
    using Elbevo.Core.Networking;
    using Elbevo.Services.Implementations;
    using Elbevo.Services.Implementations.Local;
    using Elbevo.Services.Interfaces;
    using Reflex.Enums;
    using Reflex.Core;
    using UnityEngine;

    public class RootInstaller : MonoBehaviour, IInstaller
    {
        /// <summary>
        /// Base address of the lobby service; the hub lies under hub/game.
        /// </summary>
        [SerializeField] private string servicesAddress = "https://203.0.113.10:443/";

        public void InstallBindings(ContainerBuilder builder)
        {
            builder.RegisterType(typeof(LocalPlatformApiClient), new System.Type[] { typeof(IPlatformApiClient) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(ConnectionInfoProvider), new System.Type[] { typeof(IConnectionInfoProvider) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(ConnectionInfoProvider), new System.Type[] { typeof(IConnectionInfoProvider) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(InputHandler), new System.Type[] { typeof(IInputHandler) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(AudioManager), new System.Type[] { typeof(IAudioManager) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(NetworkManager), new System.Type[] { typeof(NetworkManager) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterFactory<ILobbyClient>(c => 
            {
                var platformService = c.Resolve<IPlatformApiClient>();
                var apiClient = c.Resolve<IApiClient>();

                // Plain concatenation requires servicesAddress to end in a slash: ".../" yields
                // ".../hub/game", while a missing slash would merge the last segment with "hub".
                var baseUrl = servicesAddress + "hub/game";
                var lobbyClient = new LobbyClient(baseUrl, platformService, apiClient);

                return lobbyClient;
            }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterFactory(c =>
            {
                var platformService = c.Resolve<IPlatformApiClient>();
                // The cast makes the factory's inferred type IApiClient rather than ApiClient,
                // which matches the contract the lobby factory resolves. The bare address is
                // passed so that paths such as "lobby/list" sit directly under it.
                return new ApiClient(servicesAddress, platformService) as IApiClient;
            }, Lifetime.Singleton, Resolution.Eager);
        }
    }
}
