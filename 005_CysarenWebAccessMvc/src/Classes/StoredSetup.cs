/*
 * Keeps one process-wide setup record in a static cache and maps it to and from an XML file at
 * AppModel.cPathStoredSetupXml. The cache is filled either by ReadXmlFile, which deserializes the
 * file, or by CreateNewCache, which builds empty ConfigIis, UninstallIIS, AdminBackend and AppData
 * parts. Cached stays null until one of these runs. SaveXml writes the cache back and DeleteXml
 * removes the file. ConfigIis normalizes its address on set and assembles the site and admin URLs,
 * while boolean and version values are kept as strings in the XML and converted by wrapper
 * properties.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Cysaren.WebAccessMvc.Helpers;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    [Serializable]
    [XmlRoot("Dialogs")]
    public class StoredSetup
    {
        private static StoredSetup m_Cached = null;

        [XmlElement(ElementName = "ConfigIIS")]
        public ConfigIis ConfigIIS { get; set; }

        [XmlElement(ElementName = "UninstallIIS")]
        public UninstallIIS UninstallIIS { get; set; }

        [XmlElement(ElementName = "AdminRole")]
        public AdminBackend AdminBackend { get; set; }

        [XmlElement(ElementName = "AppData")]
        public AppData AppData { get; set; }

        public static StoredSetup Cached
        {
            get { return m_Cached; }
        }

        public static void SaveXml()
        {
            var fileHelper = new FileHelper();
            fileHelper.CreateFolderInProgramDataIfNotExist();

            var serializer = new XmlSerializer(typeof (StoredSetup));

            // With append set to false, each save truncates the file and replaces it completely.
            using (TextWriter writer = new StreamWriter(AppModel.cPathStoredSetupXml, false))
            {
                serializer.Serialize(writer, m_Cached);
            }
        }

        public static void DeleteXml()
        {
            if (File.Exists(AppModel.cPathStoredSetupXml))
            {
                File.Delete(AppModel.cPathStoredSetupXml);
            }
        }

        public static bool ReadXmlFile()
        {
            DebugLog.Log("StoredSetup.ReadXmlFile: " + AppModel.cPathStoredSetupXml);

            // With no file present, the cache is left unchanged and can still be null;
            // CreateNewCache is the way to fill it.
            if (!File.Exists(AppModel.cPathStoredSetupXml))
            {
                return false;
            }

            var serializer = new XmlSerializer(typeof (StoredSetup));

            using (FileStream fs = new FileStream(AppModel.cPathStoredSetupXml, FileMode.Open, FileAccess.Read))
            using (XmlReader reader = XmlReader.Create(fs))
            {
                // The cache is replaced only after a successful parse; a malformed file throws
                // from Deserialize and leaves the previous cache in place.
                m_Cached = (StoredSetup) serializer.Deserialize(reader);
            }
            return true;
        }

        public static void CreateNewCache()
        {
            m_Cached = new StoredSetup();
            Cached.ConfigIIS = new ConfigIis();
            Cached.AdminBackend = new AdminBackend();
            Cached.UninstallIIS = new UninstallIIS();
            Cached.AppData = new AppData();
        }
    }

    [Serializable]
    public class ConfigIis
    {
        private string m_Address;

        /// <summary>
        /// According to http://www.rfc-editor.org/rfc/rfc3330.txt, "... special address 0.0.0.0 identifies this host on this network. It MUST NOT be used as a destination address..." See "Join A Local Group" in http://www.faqs.org/rfcs/rfc3330.html.
        /// </summary>
        public const string cNonRoutableMetaAddress = "0.0.0.0";

        [XmlAttribute("installDir")]
        public string InstallDir { get; set; }

        /// <summary>
        /// This property is not serialized itself; it converts the customWebsite string. bool.Parse
        /// accepts "True" or "False" in any case and throws if the attribute was absent (null) or
        /// holds other text, so set it before reading it on a fresh cache.
        /// </summary>
        [XmlIgnore]
        public bool CustomWebsite
        {
            get { return bool.Parse(CustomWebsiteXml); }
            set { CustomWebsiteXml = value.ToString(CultureInfo.InvariantCulture); }
        }

        [XmlAttribute("customWebsite")]
        public string CustomWebsiteXml { get; set; }

        [XmlAttribute("webSiteName")]
        public string WebSiteName { get; set; }

        [XmlAttribute("webSiteId")]
        public long WebSiteId { get; set; }

        [XmlAttribute("appName")]
        public string AppName { get; set; }

        [XmlAttribute("address")]
        public string Address
        {
            get { return m_Address; }
            set
            {
                if (IPAddress.TryParse(value, out var ip) &&
                    value != cNonRoutableMetaAddress)
                {
                    m_Address = ip.ToString();
                }
                else
                {
                    m_Address = null;
                }
            }
        }

        [XmlAttribute("port")]
        public string Port { get; set; }

        [XmlAttribute("hostName")]
        public string HostName { get; set; }

        [XmlAttribute("appPool")]
        public string AppPool { get; set; }


        /// <summary>
        /// It has no XmlAttribute, so XmlSerializer writes it as a child element instead of an
        /// attribute.
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// Returns the Uri built out of the saved setup data.
        /// </summary>
        /// <returns>The Uri built out of the saved setup data.</returns>
        /// <exception cref="UriFormatException">The uri string is empty or contains only white spaces or is invalid</exception>
        public Uri GetUri()
        {
            // A non-empty HostName wins; Address is used only when HostName is null or empty.
            var address = HostName;

            if (string.IsNullOrEmpty(address))
            {
                address = Address;
            }

            var url = Protocol + "://" + address + ":" + Port + "/";

            if (!string.IsNullOrEmpty(AppName))
            {
                url = url + AppName + "/";
            }

            try
            {
                return new Uri(url);
            }
            catch (UriFormatException exception)
            {
                // The failing text is written to the event log and rethrown with the original as
                // its inner exception, so callers still catch UriFormatException.
                var message = string.Format(CultureInfo.InvariantCulture, Resources.Site.TheUrIHasAnInvalidFormat, url);
                EventLogger.Write(message, System.Diagnostics.EventLogEntryType.Error);
                throw new UriFormatException(message, exception);
            }
        }


        public Uri GetUriAdminBackend()
        {
            var url = GetUri().ToString().TrimEnd(new[] {'/'}) + "/" + "admin";
            try
            {
                return new Uri(url);
            }
            catch (UriFormatException exception)
            {
                var message = string.Format(CultureInfo.InvariantCulture, Resources.Site.TheUrIHasAnInvalidFormat, url);
                EventLogger.Write(message, System.Diagnostics.EventLogEntryType.Error);
                throw new UriFormatException(message, exception);
            }
        }
    }

    [Serializable]
    public class UninstallIIS
    {
        /// <summary>
        /// Same string-backed pattern as CustomWebsite: reading throws if keepSettings was never
        /// set.
        /// </summary>
        [XmlIgnore]
        public bool KeepSettings
        {
            get { return bool.Parse(KeepSettingsXml); }
            set { KeepSettingsXml = value.ToString(CultureInfo.InvariantCulture); }
        }

        [XmlAttribute("keepSettings")]
        public string KeepSettingsXml { get; set; }
    }

    [Serializable]
    public class AdminBackend
    {
        [XmlAttribute("sid")]
        public string Sid { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }

    [Serializable]
    public class AppData
    {
        private Version m_Version;

        [XmlAttribute("version")]
        public string VersionFromXml
        {
            get
            {
                return m_Version != null ? m_Version.ToString() : null;
            }
            set
            {
                // new Version throws on null or malformed text, so a bad version attribute makes
                // the whole deserialization fail.
                m_Version = new Version(value);
            }
        }

        [XmlIgnore]
        public Version Version
        {
            get
            {
                return m_Version;
            }
            set
            {
                m_Version = value;
            }
        }

        /// <summary>
        /// Written by enum member name; a missing attribute leaves it at None.
        /// </summary>
        [XmlAttribute("buildtarget")]
        public BuildTarget BuildTarget { get; set; }
    }
}
