/*
 * Declares one asynchronous check yielding hosts and a violation flag.
 */
using System.Threading.Tasks;

namespace Cysaren.License
{
    public interface INetworkCheckClient
    {
        #region Public methods

        Task<NetworkCheckResult> CheckAsync();

        #endregion
    }
}
