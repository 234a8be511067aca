using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Cysaren.WebAccess.Mvc.CustomSetup;

namespace Cysaren.Security.Cryptography
{
    public static class CertificateUtils
    {
        /// <summary>
        /// Installs the certificate files (*.cer, *.crt) shipped beside the program into the machine's store: a
        /// self-signed one as a trusted root, any other as a trusted publisher.
        /// </summary>
        /// <returns>The number of certificates installed.</returns>
        public static int InstallCertificates()
        {
            string[] lFiles = Directory.GetFiles(Program.AppBinDirectory)
                .Where(f => f.EndsWith(".cer", System.StringComparison.OrdinalIgnoreCase) || f.EndsWith(".crt", System.StringComparison.OrdinalIgnoreCase))
                .ToArray();
            foreach (string lFile in lFiles)
            {
                using (var lCertificate = new X509Certificate2(lFile))
                using (var lStore = new X509Store(lCertificate.Subject == lCertificate.Issuer ? StoreName.Root : StoreName.TrustedPublisher, StoreLocation.LocalMachine))
                {
                    lStore.Open(OpenFlags.ReadWrite);
                    lStore.Add(lCertificate);
                }
            }

            return lFiles.Length;
        }
    }
}
