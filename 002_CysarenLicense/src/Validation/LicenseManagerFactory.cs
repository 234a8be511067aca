using System.Threading.Tasks;
using Cysaren.License.Common;
using Microsoft.Win32;

namespace Cysaren.License.Validation
{
    public static class LicenseManagerFactory
    {
        /// <param name="pDocument">The product's licence document.</param>
        /// <param name="pUserScope">Whether the key is stored for the current user instead of the machine.</param>
        public static LicenseManager CreateLicenseManager(LicenseDocument pDocument, bool pUserScope)
        {
            return new LicenseManager(pDocument, pUserScope);
        }
    }

    /// <summary>
    /// Reads the licence key from the store the document names and has it validated by the licence server.
    /// Without a key, or with a key the server does not accept, the product is not licensed.
    /// </summary>
    public class LicenseManager
    {
        private readonly LicenseDocument mDocument;
        private readonly bool mUserScope;

        internal LicenseManager(LicenseDocument pDocument, bool pUserScope)
        {
            mDocument = pDocument;
            mUserScope = pUserScope;
        }

        public string StoredKey
        {
            get
            {
                using (RegistryKey lKey = (mUserScope ? Registry.CurrentUser : Registry.LocalMachine).OpenSubKey(mDocument.RegistryKey))
                    return lKey?.GetValue(mDocument.KeyValueName) as string;
            }
        }

        public async Task<LicenseInformation> GetLicenseInformationAsync()
        {
            string lKey = StoredKey;
            var lInformation = new LicenseInformation { Type = LicenseType.Trial, State = LicenseState.NotLicensed, LicenseKey = new LicenseKey(lKey) };
            if (string.IsNullOrEmpty(lKey))
                return lInformation;
            LicenseInformation lValidated = await LicenseServer.ValidateAsync(mDocument, lKey).ConfigureAwait(false);
            return lValidated ?? lInformation;
        }
    }
}
