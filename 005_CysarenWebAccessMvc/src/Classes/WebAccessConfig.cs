using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Cysaren.ExtensionMethods;
using Cysaren.WebAccessMvc.Helpers;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    [Serializable]
    public class WebAccessConfig
    {
        /// <summary>
        /// Empty until GetDetailsStandardSet is first read, which fills in the default ids.
        /// </summary>
        private HashSet<sbyte> m_DetailsStandardSet = new HashSet<sbyte>();
        private bool m_ShowGeneralWarnings = true;
        /// <summary>
        /// Sixty seconds, in milliseconds.
        /// </summary>
        private int m_AjaxTimeout = 60000;
        private int m_DetailsAsyncPackageSize = 50;
        private int m_TableIdsPackageSize = 1000;
        private bool m_DisableCheckboxes;
        private bool m_LockUserController;
        private bool m_ShowCheckboxRememberMe = true;
        /// <summary>
        /// 525600 equals the minutes in a 365-day year.
        /// </summary>
        private int m_AuthCookieTimeout = 525600;
        private bool m_DebugLogEnabled;
        private string m_ErrorReportSenderEmailAddress;

        /// <summary>
        /// Stays null until ReadOrCreateDefaultXml or UpdateOrCreateXml runs.
        /// </summary>
        private static WebAccessConfig m_Cached = null;

        public static WebAccessConfig Cached
        {
            get { return m_Cached; }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets AuthCookieTimeout (used in validate Auth-Cookies)
        /// </summary>
        public int AuthCookieTimeout
        {
            get { return m_AuthCookieTimeout; }
            set { m_AuthCookieTimeout = value; }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets ShowCheckboxRememberMe for the LoginWindow
        /// </summary>
        public bool ShowCheckboxRememberMe
        {
            get { return m_ShowCheckboxRememberMe; }
            set { m_ShowCheckboxRememberMe = value; }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets DebugLogEnabled
        /// </summary>
        public bool DebugLogEnabled
        {
            get { return m_DebugLogEnabled; }
            set { m_DebugLogEnabled = value; }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets if a special tab in the usersadministration enables the user to lock the users controller. (allows user controllers to change AccessRights without User Administrator)
        /// </summary>
        public bool LockUserController
        {
            get { return m_LockUserController; }
            set { m_LockUserController = value; }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets the amount of data that is requested in each call.
        /// Determines how many informations for details results are asynchronously sent to client.
        /// </summary>
        public int DetailsAsyncPackageSize
        {
            get { return m_DetailsAsyncPackageSize; }
            set { m_DetailsAsyncPackageSize = value; }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets the amount of data that is requested in each call.
        /// Determines how many tableids are asynchronously sent to client.
        /// </summary>
        public int TableIdsPackageSize
        {
            get { return m_TableIdsPackageSize; }
            set { m_TableIdsPackageSize = value; }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets the AjaxTimeout in milli seconds. Timeout for SpaceObServer calls.
        /// </summary>
        public int AjaxTimeout
        {
            get { return m_AjaxTimeout; }
            set { m_AjaxTimeout = value; }
        }

        /// <summary>
        /// Gets or sets whether a warning is displayed when a user tries to access a file that is not included in exported results.
        /// </summary>
        public bool ShowGeneralWarnings
        {
            get { return m_ShowGeneralWarnings; }
            set { m_ShowGeneralWarnings = value; }
        }

        /// <summary>
        /// Gets or sets whether the checkboxes for the assessment should be disabled.
        /// </summary>
        public bool DisableCheckboxes
        {
            get { return m_DisableCheckboxes; }
            set { m_DisableCheckboxes = value; }
        }

        /// <summary>
        /// Has a getter only, so XmlSerializer fills the existing set by adding items instead of
        /// replacing it.
        /// </summary>
        public HashSet<sbyte> DetailsStandardSet
        {
            get { return m_DetailsStandardSet; }
        }

        /// <summary>
        /// Gets the details standard set.
        /// </summary>
        [XmlIgnore]
        public HashSet<sbyte> GetDetailsStandardSet
        {
            get
            {
                // Only an empty set receives the defaults; a set loaded with any entry is returned
                // unchanged.
                if (m_DetailsStandardSet.Count == 0)
                {
                    m_DetailsStandardSet.AddRange(new HashSet<sbyte>
                    {
                        0,
                        2,
                        3,
                        4,
                        7,
                        8,
                        9
                    });
                }
                return m_DetailsStandardSet;
            }
        }

        /// <summary>
        /// NOT SET FOR LITE VERSION : Gets or sets ErrorReportSenderEmailAddress
        /// </summary>
        public string ErrorReportSenderEmailAddress
        {
            get { return m_ErrorReportSenderEmailAddress; }
            set { m_ErrorReportSenderEmailAddress = value; }
        }

        /// <summary>
        /// Writes the cache back to disk and creates a default one first when nothing was loaded.
        /// </summary>
        public static void UpdateOrCreateXml()
        {
            DebugLog.Log("WebAccessConfig.ReadOrCreateDefaultXml CreateXml");
            if (m_Cached == null)
            {
                m_Cached = new WebAccessConfig();
            }

            var fileHelper = new FileHelper();
            fileHelper.CreateFolderInProgramDataIfNotExist();

            var serializer = new XmlSerializer(typeof (WebAccessConfig));
            // The writer overwrites the file, so settings missing from the XML are saved with
            // their default values.
            using (TextWriter writer = new StreamWriter(AppModel.WebAccessConfigFilePath))
            {
                serializer.Serialize(writer, m_Cached);
            }
        }

        /// <summary>
        /// On a successful read the file is rewritten at once, so new settings show up with
        /// defaults.
        /// </summary>
        public static void ReadOrCreateDefaultXml()
        {
            DebugLog.Log("WebAccessConfig.ReadOrCreateDefaultXml: " + AppModel.WebAccessConfigFilePath);
            if (File.Exists(AppModel.WebAccessConfigFilePath))
            {
                DebugLog.Log("WebAccessConfig.ReadOrCreateDefaultXml FileExists");
                bool validXMLfile = true;

                var serializer = new XmlSerializer(typeof (WebAccessConfig));
                using (FileStream fs = new FileStream(AppModel.WebAccessConfigFilePath, FileMode.Open))
                using (XmlReader reader = XmlReader.Create(fs))
                {
                    try
                    {
                        m_Cached = (WebAccessConfig) serializer.Deserialize(reader);
                    }
                    catch (InvalidOperationException exc)
                    {
                        EventLogger.WriteException(exc);
                        validXMLfile = false;
                        // Falls back to defaults but skips the rewrite below, so the broken file
                        // stays on disk.
                        m_Cached = new WebAccessConfig();
                    }
                }
                if (validXMLfile)
                {
                    UpdateOrCreateXml();
                }
            }
            else
            {
                UpdateOrCreateXml();
            }
        }
    }
}
