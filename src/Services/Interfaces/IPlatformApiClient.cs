/*
 * Gets the platform access token asynchronously, as a string.
 */
using System.Threading.Tasks;

namespace Elbevo.Services.Interfaces
{
    public interface IPlatformApiClient
    {
        Task<string> GetAccessToken();
    }
}
