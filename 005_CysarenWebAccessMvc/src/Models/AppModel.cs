using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Hosting;
using Cysaren.Diagnostics.Logging;
using Cysaren.License;
using Cysaren.License.Validation;
using Cysaren.Security.Cryptography;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Helpers;
using Cysaren.WebAccessMvc.Properties;

namespace Cysaren.WebAccessMvc.Models
{
    /// <summary>
    /// Application-wide state and settings of the web access: folders and files, version, licence, debug log and the
    /// names shared with SpaceObServer. Every folder is built from two settable roots, so the web app and the setup
    /// program find the same files on Windows and elsewhere.
    /// </summary>
    public static class AppModel
    {
        #region Enums

        public enum ChartTypes
        {
            piechart,
            ageoffileschart,
            historychart,
            treemap
        }

        public enum ListTypes
        {
            DetailsList,
            DupfilesList,
            ExtensionsList,
            TopFilesList,
            UsersList
        }

        /// <summary>The unit sizes are shown in; None means "not read from SpaceObServer yet".</summary>
        public enum SizeUnit
        {
            None = 0,
            Bytes = 1,
            Kilobytes = 2,
            Megabytes = 3,
            Gigabytes = 4,
            Terabytes = 5,
            Auto = 6
        }

        /// <summary>The names SpaceObServer takes and gives for <see cref="SizeUnit"/>, with the same numbers.</summary>
        public enum SizeUnitAbbrev
        {
            None = 0,
            B = 1,
            KB = 2,
            MB = 3,
            GB = 4,
            TB = 5,
            Auto = 6
        }

        [Flags]
        public enum HistoryShowTypes
        {
            RealSize = 1,
            AllocatedSpace = 2,
            Average = 4
        }

        public enum ImageExportExtensions
        {
            png,
            jpg,
            gif,
            bmp
        }

        public enum FileExportExtensions
        {
            csv,
            xlsx,
            txt,
            pdf,
            html
        }

        #endregion

        #region Folders and files

        private const string cProductFolder = "SpaceObServer Web Access";
        private static string m_ApplicationRootPath;
        private static string m_DataRoot;

        /// <summary>
        /// The web application's root folder (Web.config, bin, Content, help): setting CYSAREN_WEBACCESS_ROOT, else the
        /// hosting site's folder, else the folder above the bin folder that holds this assembly.
        /// </summary>
        public static string ApplicationRootPath
        {
            get
            {
                return m_ApplicationRootPath
                    ?? Environment.GetEnvironmentVariable("CYSAREN_WEBACCESS_ROOT")
                    ?? HostingEnvironment.ApplicationPhysicalPath
                    ?? Path.GetDirectoryName(Path.GetDirectoryName(new Uri(typeof(AppModel).Assembly.CodeBase).LocalPath));
            }
            set
            {
                m_ApplicationRootPath = value;
            }
        }

        /// <summary>
        /// The folder for data shared by all users: setting CYSAREN_DATA_ROOT, else the common application data folder.
        /// </summary>
        public static string DataRoot
        {
            get
            {
                return m_DataRoot
                    ?? Environment.GetEnvironmentVariable("CYSAREN_DATA_ROOT")
                    ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            set
            {
                m_DataRoot = value;
            }
        }

        public static string cPathInProgramData => Path.Combine(DataRoot, ThisAssembly.cCompanyName, cProductFolder);

        public static string WebAccessConfigFilePath => Path.Combine(cPathInProgramData, "WebAccessConfig.xml");

        public static string cPathStoredSetupXml => Path.Combine(cPathInProgramData, "StoredSetup.xml");

        public static string cPathToDatabase => Path.Combine(cPathInProgramData, "WEBACCESS.FDB");

        public static string cPathToErrorReportDir => Path.Combine(cPathInProgramData, "ErrorReports");

        public static string DebugLogDir => Path.Combine(cPathInProgramData, "DebugLog");

        /// <summary>The zip archives of the debug log; beside, not inside, the log folder that gets zipped.</summary>
        public static string DebugLogDirCompressed => Path.Combine(cPathInProgramData, "DebugLogArchive");

        public static string UsersTempPathToAppFormatted => DebugLogDir;

        /// <summary>Where error reports and debug logs are posted: setting CYSAREN_BUGREPORT_URL, else the maker's receiver.</summary>
        public static Uri BugReportUrl => new Uri(Environment.GetEnvironmentVariable("CYSAREN_BUGREPORT_URL") ?? "https://bugreport.vendor.example/bugrepmailer.php");

        /// <summary>The SMTP server error reports fall back to: setting CYSAREN_SMTP ("host" or "host:port"), else the maker's.</summary>
        public static string BugReportSmtpServer => Environment.GetEnvironmentVariable("CYSAREN_SMTP") ?? "mail.vendor.example:25";

        /// <summary>
        /// The Firebird client library: setting CYSAREN_FBCLIENT, else the embedded fbclient.dll shipped for this
        /// process's bitness on Windows, else the system's libfbclient.so.2.
        /// </summary>
        public static string PathToFirebirdClientLibrary
        {
            get
            {
                string lLibrary = Environment.GetEnvironmentVariable("CYSAREN_FBCLIENT");
                if (!string.IsNullOrEmpty(lLibrary))
                {
                    return lLibrary;
                }

                return Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? Path.Combine(ApplicationRootPath, "bin", "Firebird", Environment.Is64BitProcess ? "x64" : "x86", "fbclient.dll")
                    : "libfbclient.so.2";
            }
        }

        /// <summary>The physical folders of the generated lists and images, one sub-folder per user.</summary>
        public static string FilePath => Path.Combine(ApplicationRootPath, "Temp", "Files");

        public static string ImagePath => Path.Combine(ApplicationRootPath, "Temp", "Images");

        /// <summary>The URL under which the generated files are served.</summary>
        public static string RelativeFilePath => "Temp/Files";

        public static string RelativeImagePath => "Temp/Images";

        public static string DebugLogFileName(string pSuffix)
        {
            return string.Format(CultureInfo.InvariantCulture, "DebugLog{0}_{1:yyyy-MM-dd}_{2}.log", pSuffix, DateTime.Now, Process.GetCurrentProcess().Id);
        }

        /// <summary>A file name made from the hash of a text: the same text gives the same name.</summary>
        public static string CreateHashedFilename(string pText)
        {
            using (SHA1 lSha = SHA1.Create())
            {
                return string.Concat(lSha.ComputeHash(Encoding.UTF8.GetBytes(pText)).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
            }
        }

        #endregion

        #region Version, culture and links

        public static Version FullVersionNumber => typeof(AppModel).Assembly.GetName().Version;

        public static Version VersionNumber => new Version(FullVersionNumber.Major, FullVersionNumber.Minor, FullVersionNumber.Build);

        public static object CopyRightYear => Regex.Matches(ThisAssembly.cCopyright, "[0-9]{4}").Cast<Match>().Last().Value;

        public static string CurrentDateFormat => "yyyy-MM-dd";

        public static string DirectorySeparator => "\\";

        public static string AltDirectorySeparator => "/";

        private const string cHomepage = "https://www.softwarehouse.example";

        public const string cContactFormUrl = cHomepage + "/contact";

        public const string cUrlPathToCustomers = "/customers";

        public static string cPathToOnlineHelpRoleSystem => GetUrlToOnlineHelp() + "roles.html";

        private static string LanguageOf(string pCultureName)
        {
            string lCulture = pCultureName ?? CultureInfo.CurrentUICulture.Name;
            return lCulture.StartsWith("de", StringComparison.OrdinalIgnoreCase) ? "de" : "en";
        }

        public static Uri GetUrlToOnlineHelp(string pCultureName = null)
        {
            return new Uri(cHomepage + "/" + LanguageOf(pCultureName) + "/spaceobserver-webaccess/help/");
        }

        public static Uri GetUrlToKnowledgeBase(string pCultureName)
        {
            return new Uri(cHomepage + "/" + LanguageOf(pCultureName) + "/knowledgebase/");
        }

        #endregion

        #region State

        public static string ClientId { get; set; }

        public static bool GlobalOptionsLoaded { get; set; } = true;

        public static bool SoSIsRegistered { get; set; } = true;

        private static readonly Lazy<bool> m_SignatureCheckOkay = new Lazy<bool>(() => SignCheck.Verify(new Uri(typeof(AppModel).Assembly.CodeBase).LocalPath));

        /// <summary>Whether the installed assembly carries a valid signature of the maker.</summary>
        public static bool SignatureCheckOkay => m_SignatureCheckOkay.Value;

        public static bool DebugLogEnabled { get; set; }

        /// <summary>
        /// Takes the debug-log switch from the configuration and lets the Cysaren log write into the debug-log folder.
        /// </summary>
        public static void DebugLogEnableViaConfig()
        {
            DebugLogEnabled = WebAccessConfig.Cached.DebugLogEnabled;
            lock (Log.Appenders)
            {
                if (!Log.Appenders.OfType<FileAppender>().Any())
                {
                    Log.Appenders.Add(new FileAppender(Path.Combine(DebugLogDir, DebugLogFileName(string.Empty))) { LogLevel = LogLevel.Debug });
                }
            }
        }

        /// <summary>
        /// Warns in the event log about host names of this machine with capital letters.
        /// </summary>
        public static void ValidateLowercaseInHostNames()
        {
            try
            {
                foreach (string lHostName in NetworkLib.HostNames.Where(h => h != h.ToLowerInvariant()))
                {
                    EventLogger.Write(string.Format(CultureInfo.InvariantCulture, "The host name '{0}' contains capital letters; use it in lower case in the site's bindings.", lHostName), EventLogEntryType.Warning);
                }
            }
            catch (SocketException lException)
            {
                EventLogger.WriteException(lException, null, EventLogEntryType.Warning);
            }
        }

        /// <summary>The columns every tree node needs; a new list each time, since callers add to it.</summary>
        public static IList<InfoType> RequiredInfoTypesForTree
        {
            get
            {
                return new List<InfoType>
                {
                    new InfoType(InfoTypes.Details.Name.ToString(), null, false, (sbyte)InfoTypes.Details.Name),
                    new InfoType(InfoTypes.Details.DisplayPath.ToString(), null, false, (sbyte)InfoTypes.Details.DisplayPath),
                };
            }
        }

        #endregion

        #region Licence

        public static LicenseManager LicenseManager { get; set; }

        public static LicenseInformation LicenseInformation { get; private set; }

        public static int LicenseDaysAvailable { get; set; }

        /// <summary>
        /// Asks the licence manager; the information is kept even when the licence is not valid.
        /// </summary>
        /// <returns>Whether a valid licence was found.</returns>
        public static async Task<bool> GetLicenseInformation()
        {
            LicenseInformation = await LicenseManager.GetLicenseInformationAsync().ConfigureAwait(false);
            return LicenseInformation.State == LicenseState.Valid;
        }

        public static bool IsTrial()
        {
            return LicenseInformation != null && LicenseInformation.Type == LicenseType.Trial;
        }

        #endregion
    }
}
