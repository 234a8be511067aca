/*
 * Uninstalls the web application. Init loads the stored setup XML and, if that succeeds, passes
 * the cached IIS settings to CustomOptions, which asks the user whether to keep custom settings.
 * Any answer other than Yes records KeepSettings as true and leaves IIS, the database and the web
 * access config in place. Yes records false, then removes the app pool and either the app or the
 * whole site through appcmd.exe, deletes the Firebird database and deletes the web access config
 * file. In both cases the start menu folder, global options file and web.config are removed, and
 * any collected errors are shown in one message box.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    /// <summary>
    /// Contains methods for uninstalling the web application and selected options.
    /// </summary>
    public static class UninstallKeepSettings
    {
        public static void Init()
        {
            // If the XML cannot be read, nothing runs, not even the start menu and file cleanup.
            if(StoredSetup.ReadXmlFile())
            {
                ConfigIis config = StoredSetup.Cached.ConfigIIS;
                CustomOptions(config.CustomWebsite, config.WebSiteName, config.AppName, config.AppPool);
            }
        }

        private static void CustomOptions(bool pCustomWebsite, string pWebSiteName, string pAppName, string pAppPool)
        {
            StringBuilder sb = new StringBuilder();

            // The default button is No, so pressing Enter keeps the settings. The flag is saved
            // before any removal starts, so it is already stored if a later step throws.
            if(MessageBox.Show(Setup.KeepCustomSettings, Setup.UninstalNoticeTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) != DialogResult.Yes)
            {
                StoredSetup.Cached.UninstallIIS.KeepSettings = true;
                StoredSetup.SaveXml();
            }
            else
            {
                StoredSetup.Cached.UninstallIIS.KeepSettings = false;
                StoredSetup.SaveXml();

                // Each step reports failure as a nonzero appcmd exit code. A failure adds a line
                // to the message but never stops the steps after it.
                if(IisRemoveAppPool(pAppPool) != 0)
                {
                    sb.AppendLine("An error occurred while removing the application pool. Please see the windows event log for detailed information.");
                }

                // When CustomWebsite is set, the whole named site is deleted. Otherwise only the
                // app under that site is removed, and the site itself is left.
                if(pCustomWebsite == false)
                {
                    if(IisRemoveApp(pWebSiteName, pAppName) != 0)
                    {
                        sb.AppendLine("An error occurred while removing the application. Please see the windows event log for detailed information.");
                    }
                }
                else
                {
                    if(IisRemoveWebSite(pWebSiteName) != 0)
                    {
                        sb.AppendLine("An error occurred while removing the web site. Please see the windows event log for detailed information.");
                    }
                }

                if(!FirebirdWrapper.DeleteDatabase())
                {
                    sb.Append("Could not delete the Embedded Firebird Database.");
                }

                DeleteWebAccessConfigFile();
            }

            SetupHelper.RemoveStartMenuFolder();
            DeleteGlobalOptionsFile();
            DeleteWebConfigFile();

            // The box appears only when at least one step reported an error.
            if(sb.Length > 0)
            {
                MessageBox.Show(sb.ToString());
            }
        }

        /// <summary>
        /// A missing file is skipped. An IOException from the delete is logged and swallowed, but
        /// other exceptions such as UnauthorizedAccessException are not caught. The two delete
        /// methods below follow the same pattern.
        /// </summary>
        private static void DeleteGlobalOptionsFile()
        {
            string fileName = Program.GlobalOptionsFullPath;

            if(File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch(IOException ex)
                {
                    EventLogger.WriteException(ex);
                }
            }
        }

        private static void DeleteWebConfigFile()
        {
            string fileName = Program.WebConfigFullPath;

            if(File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch(IOException ex)
                {
                    EventLogger.WriteException(ex);
                }
            }
        }

        private static void DeleteWebAccessConfigFile()
        {
            if(File.Exists(AppModel.WebAccessConfigFilePath))
            {
                try
                {
                    File.Delete(AppModel.WebAccessConfigFilePath);
                }
                catch(IOException ex)
                {
                    EventLogger.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// For example, the site name Main Site builds the arguments delete site /site.name:"Main
        /// Site".
        /// </summary>
        public static int IisRemoveWebSite(string pWebSiteName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("delete site");
            sb.Append(" /site.name:\"");
            sb.Append(StripQuotes(pWebSiteName));
            sb.Append("\"");

            return IisRemove(sb.ToString());
        }

        /// <summary>
        /// Example: site Main Site and app WebAccess give delete app /app.name:"Main
        /// Site/WebAccess", the path form appcmd uses for an app.
        /// </summary>
        public static int IisRemoveApp(string pWebSiteName, string pAppName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("delete app");
            sb.Append(" /app.name:\"");
            sb.Append(StripQuotes(pWebSiteName));
            sb.Append("/");
            sb.Append(StripQuotes(pAppName));
            sb.Append("\"");

            return IisRemove(sb.ToString());
        }

        public static int IisRemoveAppPool(string pAppPoolName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("delete apppool");
            sb.Append(" /apppool.name:\"");
            sb.Append(StripQuotes(pAppPoolName));
            sb.Append("\"");

            return IisRemove(sb.ToString());
        }

        /// <summary>
        /// Removing quotes keeps a name from closing the quoted argument early. A null name comes
        /// back as null, which StringBuilder.Append adds as nothing, leaving an empty quoted name.
        /// </summary>
        private static string StripQuotes(string pValue)
        {
            if(pValue == null)
            {
                return null;
            }

            return pValue.Replace("\"", string.Empty);
        }

        /// <summary>
        /// appcmd.exe is started from the system directory's inetsrv folder without a window. Its
        /// output is logged as an Information event, and its exit code is returned, where 0 means
        /// success. Standard output is read to the end before WaitForExit, because waiting first
        /// can deadlock once the output pipe buffer fills.
        /// </summary>
        private static int IisRemove(string pArguments)
        {
            int retVal = 0;

            using(System.Diagnostics.Process process = new System.Diagnostics.Process())
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.FileName = Environment.SystemDirectory + "\\inetsrv\\appcmd.exe";
                process.StartInfo.Arguments = pArguments;
                process.StartInfo.CreateNoWindow = true;
                process.Start();

                string stdOutput = process.StandardOutput.ReadToEnd();
                EventLogger.Write(stdOutput, System.Diagnostics.EventLogEntryType.Information);

                process.WaitForExit();

                retVal = process.ExitCode;
            }

            return retVal;
        }
    }

}
