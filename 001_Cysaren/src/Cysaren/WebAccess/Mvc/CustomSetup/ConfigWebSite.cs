/*
 * "Configure your website": the dialog that puts the web access into IIS, and the IIS helpers the other
 * setup steps use (site lookup, paths, application pool identity and recycling, folder and DCOM permissions).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Service;
using Microsoft.Web.Administration;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public partial class ConfigWebSite : BaseForm
    {
        /// <summary>The application pool the setup creates for the web access.</summary>
        public const string cAppPoolName = "SpaceObServerWebAccess";

        private const string cAppPoolPrefix = "IIS AppPool\\";

        public ConfigWebSite()
        {
            Text = Setup.GetConfigureTheWebSite();
        }

        /// <summary>The account the stored setup's application pool runs as.</summary>
        public static string AppPoolUser
        {
            get
            {
                string lPool = StoredSetup.Cached?.ConfigIIS?.AppPool;
                return cAppPoolPrefix + (string.IsNullOrEmpty(lPool) ? cAppPoolName : lPool);
            }
        }

        /// <summary>The installation folder: the parent of the bin folder this program runs from.</summary>
        public static string GetParentOfAppDirectory()
        {
            return Directory.GetParent(Program.AppBinDirectory).FullName;
        }

        private static Site FindSite(ServerManager pManager, long pWebSiteId)
        {
            Site lSite = pManager.Sites.FirstOrDefault(s => s.Id == pWebSiteId);
            if (lSite == null)
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "There is no website with the id {0}.", pWebSiteId), nameof(pWebSiteId));
            }

            return lSite;
        }

        /// <summary>
        /// The website's settings: its name, the application (or, without an application name, the site's root), the
        /// folder and pool it runs from and its first binding.
        /// </summary>
        public static ConfigIis GetWebsiteById(long pWebSiteId, string pAppName)
        {
            using (var lManager = new ServerManager())
            {
                Site lSite = FindSite(lManager, pWebSiteId);
                Microsoft.Web.Administration.Application lApplication = (string.IsNullOrEmpty(pAppName) ? null : lSite.Applications["/" + pAppName]) ?? lSite.Applications["/"];
                Binding lBinding = lSite.Bindings.First();
                return new ConfigIis
                {
                    WebSiteId = lSite.Id,
                    WebSiteName = lSite.Name,
                    AppName = lApplication.Path.Trim('/'),
                    CustomWebsite = lApplication.Path == "/",
                    AppPool = lApplication.ApplicationPoolName,
                    InstallDir = lApplication.VirtualDirectories.First(v => v.Path == "/").PhysicalPath,
                    Protocol = lBinding.Protocol,
                    Address = lBinding.Address,
                    Port = lBinding.Port.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    HostName = lBinding.Host
                };
            }
        }

        public static long GetWebSiteIdByName(string pWebSiteName)
        {
            using (var lManager = new ServerManager())
            {
                Site lSite = lManager.Sites[pWebSiteName ?? string.Empty];
                return lSite == null ? 0 : lSite.Id;
            }
        }

        /// <summary>The id of the website that serves the folder, from its root or one of its applications; 0 for none.</summary>
        public static long GetWebSiteIdByPhysicalPath(string pPhysicalPath)
        {
            using (var lManager = new ServerManager())
            {
                Site lSite = lManager.Sites.FirstOrDefault(s => s.Applications.Any(a => a.VirtualDirectories.Any(v => OleService.SamePath(v.PhysicalPath, pPhysicalPath))));
                return lSite == null ? 0 : lSite.Id;
            }
        }

        /// <summary>Points the website's root at the folder.</summary>
        public static void IisUpdateWebSite(string pWebSiteName, string pPhysicalPath)
        {
            using (var lManager = new ServerManager())
            {
                lManager.Sites[pWebSiteName].Applications["/"].VirtualDirectories.First(v => v.Path == "/").PhysicalPath = pPhysicalPath;
                lManager.CommitChanges();
            }
        }

        /// <summary>Points the website's applications that run in the pool at the folder.</summary>
        public static void IisUpdateApp(string pWebSiteName, string pAppPool, string pPhysicalPath)
        {
            using (var lManager = new ServerManager())
            {
                foreach (Microsoft.Web.Administration.Application lApplication in lManager.Sites[pWebSiteName].Applications.Where(a => a.Path != "/" && a.ApplicationPoolName == pAppPool))
                {
                    lApplication.VirtualDirectories.First(v => v.Path == "/").PhysicalPath = pPhysicalPath;
                }

                lManager.CommitChanges();
            }
        }

        /// <summary>The identity type of the pool, or null when there is no such pool.</summary>
        public static string GetAppPoolIdentityType(string pAppPool)
        {
            using (var lManager = new ServerManager())
            {
                return lManager.ApplicationPools[pAppPool ?? string.Empty]?.ProcessModel.IdentityType.ToString();
            }
        }

        public static void EnsureAppPoolIdentity(string pAppPool, ProcessModelIdentityType pIdentityType)
        {
            using (var lManager = new ServerManager())
            {
                lManager.ApplicationPools[pAppPool].ProcessModel.IdentityType = pIdentityType;
                lManager.CommitChanges();
            }
        }

        /// <summary>Recycles the pool of the stored setup, so the web application starts anew (e.g. with a new key).</summary>
        public static void RecycleAppPool()
        {
            string lPool = StoredSetup.ReadXmlFile() && !string.IsNullOrEmpty(StoredSetup.Cached.ConfigIIS?.AppPool) ? StoredSetup.Cached.ConfigIIS.AppPool : cAppPoolName;
            try
            {
                EventLogger.Write(Setup.GetRecyclingAppPool() + " " + lPool, EventLogEntryType.Information);
                using (var lManager = new ServerManager())
                {
                    lManager.ApplicationPools[lPool].Recycle();
                }
            }
            catch (Exception lException)
            {
                EventLogger.WriteException(lException, Setup.GetErrorWhileRecycleAppPool());
            }
        }

        /// <summary>
        /// The SID of an account; an application pool's account ("IIS AppPool\name") has the virtual-account SID
        /// S-1-5-82 with the SHA-1 hash of the upper-case pool name.
        /// </summary>
        private static SecurityIdentifier AccountSid(string pAccount)
        {
            try
            {
                return (SecurityIdentifier)new NTAccount(pAccount).Translate(typeof(SecurityIdentifier));
            }
            catch (IdentityNotMappedException) when (pAccount.StartsWith(cAppPoolPrefix, StringComparison.OrdinalIgnoreCase))
            {
                byte[] lHash;
                using (SHA1 lSha1 = SHA1.Create())
                {
                    lHash = lSha1.ComputeHash(Encoding.Unicode.GetBytes(pAccount.Substring(cAppPoolPrefix.Length).ToUpperInvariant()));
                }

                return new SecurityIdentifier("S-1-5-82-" + string.Join("-", Enumerable.Range(0, 5).Select(i => BitConverter.ToUInt32(lHash, i * 4))));
            }
        }

        /// <summary>
        /// Gives the pool's account modify rights on the installation folder. Where the rights cannot be set, the
        /// event log says so and asks for the manual steps; the setup goes on.
        /// </summary>
        public static void GrantFolderPermissions(string pAccount, string pPath, string pAppPool)
        {
            try
            {
                DirectorySecurity lSecurity = Directory.GetAccessControl(pPath);
                lSecurity.AddAccessRule(new FileSystemAccessRule(AccountSid(pAccount), FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(pPath, lSecurity);
            }
            catch (Exception lException) when (lException is PlatformNotSupportedException || lException is UnauthorizedAccessException || lException is IdentityNotMappedException || lException is InvalidOperationException)
            {
                EventLogger.WriteException(lException, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1}, {2}, {3}) {4}",
                    Setup.GetCouldNotSetPermissionsForApppoolUser(), pAccount, pAppPool, pPath, Setup.GetPleaseUseInstallStepsToSetPermissionsManually()), EventLogEntryType.Warning);
            }
        }

        /// <summary>Lets the account start SpaceObServer through DCOM.</summary>
        public static void GrantComPermissions(string pAccount)
        {
            COMHelper.GrantComPermissionsForSoS(AccountSid(pAccount).Value);
        }
    }
}
