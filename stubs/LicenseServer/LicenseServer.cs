// Stand-in for the maker's licence server, compiled into Cysaren.License: it always refuses, so no key is ever valid here.
using System.Threading.Tasks;
using Cysaren.License.Common;

namespace Cysaren.License.Validation
{
    internal static class LicenseServer
    {
        /// <summary>The licence information of an accepted key, or null for a refused one: every key is refused.</summary>
        public static Task<LicenseInformation> ValidateAsync(LicenseDocument pDocument, string pKey)
        {
            return Task.FromResult<LicenseInformation>(null);
        }
    }
}
