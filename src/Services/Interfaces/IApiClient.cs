using System.Threading.Tasks;

namespace Elbevo.Services.Interfaces
{
    /// <summary>
    /// JSON requests against the services address, each sent with the platform's bearer token.
    /// </summary>
    public interface IApiClient
    {
        Task<T> Get<T>(string path);
        Task<T> Post<Body, T>(string path, Body body);
        Task<T> Post<T>(string path);
    }
}
