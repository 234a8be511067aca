/*
 * Runs installer steps chosen by command-line switches. Main checks each known switch with an
 * exact, case-insensitive match, one after another in a fixed order, so one call can combine
 * several switches and they run in the order they appear in the code, not the order given on the
 * command line. Each step shows a Windows Forms dialog through Application.Run, starts the server
 * executable beside this program, or edits configuration, permissions or the Firebird database.
 * Failures are written to the event log and usually shown in a message box; some steps also set
 * Environment.ExitCode to the installer failure code, and the run still goes on to the remaining
 * switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Text;
using System.Reflection;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Service;
using System.Diagnostics;
using Cysaren.WebAccess.Mvc.CustomSetup.Exceptions;
using Cysaren.WebAccess.Mvc.CustomSetup.Forms;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.ExtensionMethods;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public static class Program
    {
        public static string SelfExeName { get; } = "CustomSetup.exe";
        /// <summary>
        /// Location of the running assembly, so AppBinDirectory is the folder that holds this setup
        /// executable.
        /// </summary>
        private static string sourcepath = Assembly.GetExecutingAssembly().Location;
        public static string AppBinDirectory => Path.GetDirectoryName(sourcepath);
        /// <summary>
        /// All-users Start Menu "Programs" folder plus a fixed subfolder name.
        /// </summary>
        public static string PathToStartMenu => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "SpaceObServer" + " " + "Web Access");
        private static string pathToDism = null;
        /// <summary>
        /// Computed on first read and cached in pathToDism, so later reads return the same path.
        /// </summary>
        public static string PathToDism
        {
            get
            {
                if (pathToDism == null)
                {
                    pathToDism = Environment.SystemDirectory + @"\DISM.exe";
                    // A 4-byte IntPtr means a 32-bit process. On a 64-bit Windows system, such a
                    // process is redirected from System32 to SysWOW64. The SysNative alias gets
                    // round that and reaches the native 64-bit DISM.exe.
                    if (IntPtr.Size == 4)
                    {
                        if (Environment.Is64BitOperatingSystem == true)
                        {
                            pathToDism = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\SysNative\DISM.exe";
                        }
                    }
                }

                return pathToDism;
            }
        }
        /// <summary>
        /// Compared with Version.Parse against the registry value. For example, "4.8.03761" is at
        /// least "4.8", because the missing build part of 4.8 counts as lower. "4.7.2" is below it
        /// and fails the check.
        /// </summary>
        public static readonly string cMinRequiredNetVersion = "4.8";
        private static string globalOptionsFileName = "GlobalOptions.config";
        public static string GlobalOptionsFullPath => Path.Combine(AppBinDirectory, globalOptionsFileName);
        private static string webConfigFileName = "Web.config";
        /// <summary>
        /// Resolved from AppModel.ApplicationRootPath, not AppBinDirectory, so the web site's
        /// config and its backup live in the application root.
        /// </summary>
        public static string WebConfigFullPath => Path.Combine(AppModel.ApplicationRootPath, webConfigFileName);
        private static string webConfigFileNameBackup = "Web.config.bak";
        public static string WebConfigFullPathBackupFile => Path.Combine(AppModel.ApplicationRootPath, webConfigFileNameBackup);
        public static readonly int cWarmupTrials = 3;
        public static readonly int cWarmupInterval = 5000;

        [STAThread]
        public static void Main(string[] args)
        {
            List<string> lArgs; 

            // Records every argument joined by spaces, so the event log shows which switches this
            // run received.
            EventLogger.Write("CustomSetup Start " + string.Join(" ", args), EventLogEntryType.Information);

            Application.EnableVisualStyles();

            // Must run before any form is created, because Windows Forms throws once a window
            // already exists. It is therefore done before any switch handler.
            Application.SetCompatibleTextRenderingDefault(false);

            // Set up before the handlers so that errors from any step are reported.
            ErrorReportWrapper.SetupErrorReportingForSetup();

            // Transform args array to List<string>.
            lArgs = args.ToList();

            // Install the needed certificates.
            if (lArgs.Any(d => d.Equals("/INSTALLCERFITICATES", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // Only CryptographicException is caught. The user sees a warning, and the
                // remaining switches still run.
                try
                {
                    Cysaren.Security.Cryptography.CertificateUtils.InstallCertificates();
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    EventLogger.WriteException(ex);
                    MessageBox.Show($"{Setup.InstallationErrorMessage()}{Setup.ParagraphSeparator()}{Setup.ContactSupportStaff()}",
                        Setup.InstallationErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            if (lArgs.Any(d => d.Equals("/CHECKDOTNET45", StringComparison.OrdinalIgnoreCase)) == true)
            {
                string installed_ver = String.Empty;
                // The result is null when the key or the value is missing or the value isn't a
                // string. The message below then reports "No entry in registry".
                installed_ver = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", null) as string;

                try
                {
                    // Check if the required .NET Framework or higher is installed.
                    if (!((installed_ver != null) && (Version.Parse(installed_ver) >= Version.Parse(cMinRequiredNetVersion))))
                    {
                        throw new MissingDotNetFrameworkException();
                    }
                }
                catch (MissingDotNetFrameworkException exception)
                {
                    var msg = new StringBuilder();
                    msg.AppendLine("SpaceObServer Web Access requires minimum V" + cMinRequiredNetVersion + " of the .NET Framework.");
                    msg.AppendLine();
                    var foundStr = installed_ver != null ? "V" + installed_ver : "No entry in registry";
                    msg.AppendLine("Found: " + foundStr + ". Please install a suitable .NET Framework.");

                    // Set before the dialog runs, so the installer gets the failure code even if
                    // the user just closes the form.
                    Environment.ExitCode = Classes.MsiExitCodes.cErrorInstallFailure;

                    // Transform the message to a single string.
                    args = new[] { msg.ToString() };

                    using (var form = new NET45Error(args))
                        Application.Run(form);

                    // Logged after the dialog closes.
                    EventLogger.WriteException(exception);
                }
            }

            // Create the global options file from its template, if it does not exist yet.
            if (lArgs.Any(d => d.Equals("/CREATEGLOBALOPTIONS", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // The OleService instance is disposed as soon as the options file has been
                // created.
                using (var oleService = new OleService())
                    GlobalOptions.CreateIfNotExist(oleService);
            }

            // Restore the web configuration file from its backup.
            if (lArgs.Any(d => d.Equals("/CREATEWEBCONFIG", StringComparison.OrdinalIgnoreCase)) == true)
            {
                CreateWebConfig();
            }

            // Show the 'SpaceObServer Installation Key' dialog.
            if (lArgs.Any(d => d.Equals("/SHOWINSTALLATIONKEYDIALOG", StringComparison.OrdinalIgnoreCase)) == true)
            {
                FileService.CallExecutable(GetServerExePath(), "/Register");
            }

            // Change the installation key and recycle the App Pool.
            if (lArgs.Any(d => d.Equals("/CHANGEKEYDIALOG", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // The application pool is recycled after this call, so the running web application
                // restarts after the key change.
                FileService.CallExecutable(GetServerExePath(), "/CHANGEKEYDIALOG");

                ConfigWebSite.RecycleAppPool();
            }

            // Register the SpaceObServer.exe status bar ole automation server
            if (lArgs.Any(d => d.Equals("/REGISTEROLE", StringComparison.OrdinalIgnoreCase)) == true)
            {
                SpaceObServerWrapper.RegisterOle();
            }

            // Activate Windows Features
            if (lArgs.Any(d => d.Equals("/ACTIVATEWINDOWSFEATURES", StringComparison.OrdinalIgnoreCase)) == true)
            {
                try
                {
                    // Checks the resolved path first; a missing DISM.exe is logged and shown
                    // through the DISMError form.
                    if (PathToDism == null || !File.Exists(pathToDism))
                    {
                        throw new DismNotFoundException($"Could not find dism at path: {pathToDism}");
                    }
                }
                catch (DismNotFoundException exception)
                {
                    EventLogger.WriteException(exception);
                    using (var form = new DISMError())
                        Application.Run(form);
                }

                // Reached whether or not the DISM check failed, so the features form always opens
                // after any error dialog.
                using (var form = new ActivateWindowsFeatures())
                    Application.Run(form);
            }

            // Show Form 'Configure your website' (.\CustomSetup.exe /SHOWCONFIGIIS)
            if (lArgs.Any(d => d.Equals("/SHOWCONFIGIIS", StringComparison.OrdinalIgnoreCase)) == true)
            {
                try
                {
                    using (var cfgForm = new ConfigWebSite())
                        Application.Run(cfgForm);
                }
                catch (Exception ex)
                {
                    // Logs the outer message and then the message of the innermost exception,
                    // since a wrapped exception may hide the real cause.
                    EventLogger.Write(ex.Message, EventLogEntryType.Error);
                    EventLogger.Write(ex.GetInnermostException().Message, EventLogEntryType.Error);
                }
            }

            // Grant permissions for the selected App Pool to the installation path.
            // (.\CustomSetup.exe /GRANTAPPPOOLPERMISSIONS)
            if (lArgs.Any(d => d.Equals("/GRANTAPPPOOLPERMISSIONS", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // A true result means the stored setup was loaded into StoredSetup.Cached. The web
                // site ID and application name used below come from it.
                if (StoredSetup.ReadXmlFile() == true)
                {
                    try
                    {
                        var iis = ConfigWebSite.GetWebsiteById(StoredSetup.Cached.ConfigIIS.WebSiteId, StoredSetup.Cached.ConfigIIS.AppName);
                        // Grants the application pool user rights on the parent of the application
                        // directory, then COM rights. A failure in either call goes to the catch
                        // block.
                        ConfigWebSite.GrantFolderPermissions(ConfigWebSite.AppPoolUser, ConfigWebSite.GetParentOfAppDirectory(),
                            iis.AppPool);
                        ConfigWebSite.GrantComPermissions(ConfigWebSite.AppPoolUser);
                    }
                    catch (Exception ex)
                    {
                        var userMessage = string.Format(CultureInfo.InvariantCulture, Setup.SetPermissionErrorMessageText());
                        // Adds the user-facing text to the exception's Data, so the event log
                        // entry carries it with the stack trace.
                        ex.Data.Add("UserMessage", userMessage);
                        EventLogger.WriteException(ex);
                        MessageBox.Show($"{userMessage} {Setup.ContactSupportStaffText()}", Setup.ErrorCaption(),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    var message = $"{Setup.WriteSettingXmlToRegistryErrorText()} {Setup.EnsureMinSetupRunFullyText()}";
                    MessageBox.Show(message, Setup.InstallationError(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EventLogger.Write(message, EventLogEntryType.Error);
                    // Without stored settings no permissions are granted, and the installer is
                    // told the step failed.
                    Environment.ExitCode = Classes.MsiExitCodes.cErrorInstallFailure;
                }
            }

            // Create or replace the start menu files.
            if (lArgs.Any(d => d.Equals("/CREATEORREPLACESTARTMENUFILES", StringComparison.OrdinalIgnoreCase)) == true)
            {
                if (SetupHelper.CreateShortcuts() == false)
                {
                    // Do not return 0 as the installer should not continue and should indicate failure.
                    Environment.ExitCode = Classes.MsiExitCodes.cErrorInstallFailure;
                }
            }

            // If not done yet, create Firebird database and fulfill its preconditions.
            if (lArgs.Any(d => d.Equals("/CREATEORUPDATEFIREBIRD", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // The database file's existence is checked first and drives the rest. A new file
                // gets the default data and the directory sync. An existing one only gets its
                // schema created or updated.
                using (var conn = new FbConnection())
                {
                    conn.ConnectionString = new FirebirdWrapper().Connectionstring;

                    var dbFileAlreadyExists = File.Exists(AppModel.cPathToDatabase);
                    if (!dbFileAlreadyExists)
                    {
                        FirebirdWrapper.CreateDatabase(conn);
                    }

                    using (var fbCmd = new FbCommand())
                    {
                        fbCmd.Connection = conn;
                        // Opened only after CreateDatabase, so the connection attaches to a file
                        // that now exists.
                        fbCmd.Connection.Open();

                        FirebirdWrapper.CreateOrUpdateSchema(fbCmd);

                        if (!dbFileAlreadyExists)
                        {
                            FirebirdWrapper.CreateDefaultData(fbCmd);

                            // Blocking Wait calls make the login sync finish before the
                            // role-member sync starts. A failure comes out as an
                            // AggregateException.
                            SetupTasks.SyncAdLoginAsync().Wait();

                            SetupTasks.SyncRoleMembersAsync().Wait();
                        }
                    }
                }
            }

            // Show 'Administrator Role' dialog
            if (lArgs.Any(d => d.Equals("/SHOWADMINROLE", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // Either context switch tells the admin role form that it was started from the
                // installation folder or the Start Menu rather than by the installer.
                var isContext = lArgs.Any(d => d.Equals("/CONTEXTINSTALLATIONFOLDER", StringComparison.OrdinalIgnoreCase)) ||
                    lArgs.Any(d => d.Equals("/CONTEXTSTARTMENU", StringComparison.OrdinalIgnoreCase));

                using (var admRoleForm = new AdminRole(isContext))
                    Application.Run(admRoleForm);
            }

            // Show 'GrantAccessToAllAccounts' dialog
            if (lArgs.Any(d => d.Equals("/GRANTACCESSTOEACHACCOUNT", StringComparison.OrdinalIgnoreCase)) == true)
            {
                using (var admRoleForm = new GrantAccessToAllAccounts())
                    Application.Run(admRoleForm);
            }

            // Show Database Connection String
            if (lArgs.Any(d => d.Equals("/SOSCONNECTIONSTRING", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // Runs the server executable with the connection string switch, then reads the
                // resulting connection string through an OleService instance.
                FileService.CallExecutable(GetServerExePath(), "/CONNECTIONSTRING");

                string connectionString;
                using (var oleSvc = new OleService("ConnectionStringWinAuth"))
                    connectionString = oleSvc.DbConnectionString;

                if (!string.IsNullOrEmpty(connectionString))
                {
                    // Upper-cased with the invariant culture, so "integrated security=SSPI"
                    // matches too. Only connection strings that use Windows authentication open
                    // the dialog; all others are skipped.
                    if (connectionString.ToUpper(CultureInfo.InvariantCulture).Contains("INTEGRATED SECURITY"))
                    {
                        using (var connStrForm = new ConnectionStringWinAuth())
                            Application.Run(connStrForm);
                    }
                }
            }

            // Start the Web Site to pre-compile the App
            if (lArgs.Any(d => d.Equals("/SHOWSTARTWEBSITE", StringComparison.OrdinalIgnoreCase)) == true)
            {
                using (var cfgForm = new StartWebsite())
                    Application.Run(cfgForm);
            }

            // Update current installed App Version 
            // Reset all login timestamps to make sure only one user is logged in.
            if (lArgs.Any(d => d.Equals("/UPDATEAPPINFO", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // The return value is not checked here. When no AppData exists, a new one is
                // created on the cached object.
                StoredSetup.ReadXmlFile();

                // Update current installed App Version 
                if (StoredSetup.Cached.AppData == null)
                {
                    StoredSetup.Cached.AppData = new AppData();
                }

                StoredSetup.Cached.AppData.Version = AppModel.FullVersionNumber;

                // Must be tested before BuildTarget is set to Full below, or a demo installation
                // would never be detected. In that case every stored login timestamp is reset.
                if (StoredSetup.Cached.AppData.BuildTarget == BuildTarget.Demo)
                {
                    new FirebirdWrapper().ResetAllLoginTimestamps();
                }

                // And update the install build target.
                StoredSetup.Cached.AppData.BuildTarget = BuildTarget.Full;
                // Writes the new version and build target back to the stored setup.
                StoredSetup.SaveXml();
            }

            // Recycle AppPool
            if (lArgs.Any(d => d.Equals("/RECYCLEAPPPOOL", StringComparison.OrdinalIgnoreCase)) == true)
            {
                ConfigWebSite.RecycleAppPool();
            }

            // Unregister the interprocess OLE Automation Server for the Status Bar
            if (lArgs.Any(d => d.Equals("/UNREGISTEROLE", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // A non-zero exit code from the server executable is only logged as a warning;
                // Environment.ExitCode stays unchanged.
                var retVal = FileService.CallExecutable(GetServerExePath(), "/unregserver");
                if (retVal != 0)
                {
                    EventLogger.Write("Cannot unregister the SpaceObServer.exe. Exit code: " + retVal, EventLogEntryType.Warning);
                }
            }

            // Show Form 'Uninstall IIS' (.\CustomSetup.exe /SHOWUNINSTALLIIS)
            if (lArgs.Any(d => d.Equals("/SHOWUNINSTALLIIS", StringComparison.OrdinalIgnoreCase)) == true)
            {
                UninstallKeepSettings.Init();
            }

            // Update the existing installation
            if (lArgs.Any(d => d.Equals("/UPDATE", StringComparison.OrdinalIgnoreCase)) == true)
            {
                // A missing web site ID sets the failure code and shows an error. The update still
                // continues with the IIS site and the pool identity.
                if (!SetupTasks.EnsureWebsiteId())
                {
                    var message = $"{Setup.UpdateDifferentBigInstallationText()} {Setup.EnsureMinSetupRunFullyText()}";
                    MessageBox.Show(message, Setup.InstallationError(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EventLogger.Write(message, EventLogEntryType.Error);
                    Environment.ExitCode = Classes.MsiExitCodes.cErrorInstallFailure;
                }

                SetupTasks.UpdateIisWebsite();

                if (!SetupTasks.EnsureAppPoolIdentity())
                {
                    var message = $"{Setup.AppPoolIdentityErrorText()} {Setup.EnsureMinSetupRunFullyText()}";
                    MessageBox.Show(message, Setup.InstallationError(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EventLogger.Write(message, EventLogEntryType.Error);
                    Environment.ExitCode = Classes.MsiExitCodes.cErrorInstallFailure;
                }

                // Restoring Web.config from its backup is the last update step, after the IIS site
                // has been updated.
                CreateWebConfig();
            }
        }
        /// <summary>
        /// Overwrites Web.config with its backup copy. IOException and NotSupportedException are
        /// only logged and leave the exit code alone; any other exception leaves the method.
        /// </summary>
        private static void CreateWebConfig()
        {
            try
            {
                EventLogger.Write($"Copy {WebConfigFullPathBackupFile} to {WebConfigFullPath}", EventLogEntryType.Information);
                File.Copy(WebConfigFullPathBackupFile, WebConfigFullPath, true);
            }
            catch (IOException ex)
            {
                EventLogger.WriteException(ex);
            }
            catch (NotSupportedException ex)
            {
                EventLogger.WriteException(ex);
            }
        }

        /// <summary>
        /// Builds the server executable path by string concatenation in the same folder as this
        /// assembly, which is the same folder AppBinDirectory returns.
        /// </summary>
        internal static string GetServerExePath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SpaceObServer.exe";
        }
    }
}
