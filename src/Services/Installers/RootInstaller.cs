namespace Elbevo.Services.Installers
{
    using Elbevo.Boot;
    using Elbevo.Services.Implementations;
    using Elbevo.Services.Implementations.Local;
    using Elbevo.Services.Interfaces;
    using Reflex.Enums;
    using Reflex.Core;
    using UnityEngine;

    public class RootInstaller : MonoBehaviour, IInstaller
    {
        public void InstallBindings(ContainerBuilder builder)
        {
            builder.RegisterType(typeof(LocalPlatformApiClient), new System.Type[] { typeof(IPlatformApiClient) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(ConnectionInfoProvider), new System.Type[] { typeof(IConnectionInfoProvider) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(ConnectionInfoProvider), new System.Type[] { typeof(IConnectionInfoProvider) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(InputHandler), new System.Type[] { typeof(IInputHandler) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterType(typeof(AudioManager), new System.Type[] { typeof(IAudioManager) }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterFactory<ILobbyClient>(c => 
            {
                var platformService = c.Resolve<IPlatformApiClient>();
                var apiClient = c.Resolve<IApiClient>();

                var baseUrl = "http://203.0.113.10:443/hub/game";
                var lobbyClient = new LobbyClient(baseUrl, platformService, apiClient);

                return lobbyClient;
            }, Lifetime.Singleton, Resolution.Eager);
            builder.RegisterFactory(c =>
            {
                var platformService = c.Resolve<IPlatformApiClient>();
                var baseUrl = "http://203.0.113.10:443/";

                return new ApiClient(baseUrl, platformService) as IApiClient;
            }, Lifetime.Singleton, Resolution.Eager);
        }
    }
}
