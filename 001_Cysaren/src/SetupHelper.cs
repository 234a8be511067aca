/*
 * Creates and removes the product's shortcuts. CreateShortcuts reads the stored setup and resolves
 * the configured IIS website to get the portal and admin URIs. It then empties the start-menu
 * folder of .url and .lnk files and writes internet shortcuts (.url text files) and Windows Script
 * Host .lnk shortcuts into both the installation folder and the start-menu folder. Afterwards it
 * runs the backend executable on the two database-configuration shortcuts. CleanStartMenuShortcuts
 * and RemoveStartMenuFolder undo the start-menu part; all three read Program.PathToStartMenu, so
 * it must name the same folder for creation and cleanup.
 */
using Cysaren.WebAccessMvc;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Program = Cysaren.WebAccess.Mvc.CustomSetup.Program;
using SetupResources = Cysaren.WebAccess.Mvc.CustomSetup.Resources;

internal static class SetupHelper
{
    public const string UrlExtension = ".url";
    public const string LnkExtension = ".lnk";

    private const string InternetLinkOpenWebInBrowserString = "Open SpaceObServer Web Access.url";
    private const string InternetLinkConfigureString = "Configure SpaceObServer Web Access.url";
    private const string ConfigureDatabaseShortcutWithExtensionString = "Configure SpaceObServer Web Access Database.lnk";
    private const string ConfigureRoleShortcutWithExtensionString = "Configure SpaceObServer Web Access Administrator Role.lnk";
    private const string ChangeKeyShortcutWithExtensionString = "Change SpaceObServer Web Access Installation Key.lnk";

    /// <summary>
    /// Yields "Help SpaceObServer Web Access.lnk"; it is used only for the start-menu copy.
    /// </summary>
    private static string HelpShortcutWithExtensionString
    {
        get
        {
            return string.Format(CultureInfo.CurrentCulture, "Help {0}{1}", "SpaceObServer Web Access", LnkExtension);
        }
    }

    /// <summary>
    /// The help shortcut points straight at this .chm file, so Windows opens it with its registered
    /// handler.
    /// </summary>
    private static string HelpFile
    {
        get
        {
            return Path.Combine(AppModel.ApplicationRootPath, "help", "SpaceObServerWebAccess.chm");
        }
    }

    /// <summary>
    /// Creates all SpaceObServer Web Access shortcuts.
    /// </summary>
    /// <returns>Success.</returns>
    public static bool CreateShortcuts()
    {
        // The XML must be read first, because the next line takes the website id and application
        // name from StoredSetup.Cached.
        StoredSetup.ReadXmlFile();
        var webSite = Cysaren.WebAccess.Mvc.CustomSetup.ConfigWebSite.GetWebsiteById(StoredSetup.Cached.ConfigIIS.WebSiteId, StoredSetup.Cached.ConfigIIS.AppName);

        var iconFile = Path.Combine(AppModel.ApplicationRootPath, "Content", "IconsWebAccess", "favicon.ico");
        // Despite its name this is the bin subfolder, where the three target executables live.
        var applicationRootPath = Path.Combine(AppModel.ApplicationRootPath, "bin");
        var pathToSpaceObServerBackend = Path.Combine(applicationRootPath, "SpaceObServer.exe");
        var pathToCustomSetup = Path.Combine(applicationRootPath, "CustomSetup.exe");
        var pathToLicenseManager = Path.Combine(applicationRootPath, "LicenseManager.exe");

        // Stale or renamed start-menu shortcuts are removed before recreation. Files in the
        // installation folder are simply overwritten by the writes below.
        CleanStartMenuShortcuts();

        Uri urlToOpenWebInBrowser;
        Uri urlToConfigureWebPortal;
        // Both URIs are built before any shortcut is written. An invalid binding therefore leaves
        // the start-menu folder already emptied but with no new shortcuts.
        try
        {
            urlToOpenWebInBrowser = webSite.GetUri();
            urlToConfigureWebPortal = webSite.GetUriAdminBackend();
        }
        catch (UriFormatException exception)
        {
            // Retry runs the whole method again, rereading the stored setup so a binding corrected
            // meanwhile is picked up; each retry adds a stack frame. Cancel returns false.
            var result = MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", exception.Message, SetupResources.Setup.GetBlank(), SetupResources.Setup.GetPleaseConfigureAValidBinding()), SetupResources.Setup.GetInvalidUri(), MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation);

            if (result == DialogResult.Retry)
            {
                return CreateShortcuts();
            }

            return false;
        }

        // Create the shortcuts in the installation folder.
        CreateShortcutUrl(AppModel.ApplicationRootPath, InternetLinkOpenWebInBrowserString, urlToOpenWebInBrowser);
        CreateShortcutUrl(AppModel.ApplicationRootPath, InternetLinkConfigureString, urlToConfigureWebPortal);
        CreateShortcutFile(AppModel.ApplicationRootPath, ConfigureDatabaseShortcutWithExtensionString, pathToSpaceObServerBackend, SetupResources.Setup.GetDescriptionDatabaseConfig(), "/CONNECTIONSTRING", iconFile);
        // The role shortcut differs between locations only in its context switch:
        // /CONTEXTINSTALLATIONFOLDER here and /CONTEXTSTARTMENU in the start-menu copy.
        CreateShortcutFile(AppModel.ApplicationRootPath, ConfigureRoleShortcutWithExtensionString, pathToCustomSetup, SetupResources.Setup.GetDescriptionShowAdminRoleConfig(), "/SHOWADMINROLE /CONTEXTINSTALLATIONFOLDER", iconFile);
        CreateShortcutFile(AppModel.ApplicationRootPath, ChangeKeyShortcutWithExtensionString, pathToLicenseManager, SetupResources.Setup.GetDescriptionChangeKeyDialog(), "license query", iconFile);

        // The start-menu folder may not exist yet, for example after RemoveStartMenuFolder; the
        // shortcut writers below need it to exist.
        if (!Directory.Exists(Program.PathToStartMenu))
        {
            Directory.CreateDirectory(Program.PathToStartMenu);
        }

        CreateShortcutUrl(Program.PathToStartMenu, InternetLinkOpenWebInBrowserString, urlToOpenWebInBrowser);
        CreateShortcutUrl(Program.PathToStartMenu, InternetLinkConfigureString, urlToConfigureWebPortal);

        CreateShortcutFile(Program.PathToStartMenu, ConfigureDatabaseShortcutWithExtensionString, pathToSpaceObServerBackend, SetupResources.Setup.GetDescriptionDatabaseConfig(), "/CONNECTIONSTRING", iconFile);
        CreateShortcutFile(Program.PathToStartMenu, ConfigureRoleShortcutWithExtensionString, pathToCustomSetup, SetupResources.Setup.GetDescriptionShowAdminRoleConfig(), "/SHOWADMINROLE /CONTEXTSTARTMENU", iconFile);
        CreateShortcutFile(Program.PathToStartMenu, ChangeKeyShortcutWithExtensionString, pathToLicenseManager, SetupResources.Setup.GetDescriptionChangeKeyDialog(), "license query", iconFile);
        // The help shortcut has no arguments and no icon, so the Windows Script Host defaults for
        // both remain.
        CreateShortcutFile(Program.PathToStartMenu, HelpShortcutWithExtensionString, HelpFile, SetupResources.Setup.GetDescriptionHelpShortCut());

        // This runs after the .lnk files are saved, because it is handed their full paths, quoted
        // so that the spaces in the names survive. Its return codes are ignored.
        FileService.CallExecutable(pathToSpaceObServerBackend, string.Format(CultureInfo.InvariantCulture, "/SETADMINFLAG \"{0}\" /NOGUI", Path.Combine(Program.PathToStartMenu, ConfigureDatabaseShortcutWithExtensionString)));
        FileService.CallExecutable(pathToSpaceObServerBackend, string.Format(CultureInfo.InvariantCulture, "/SETADMINFLAG \"{0}\" /NOGUI", Path.Combine(AppModel.ApplicationRootPath, ConfigureDatabaseShortcutWithExtensionString)));

        // True means only that the URIs were valid and the shortcut writes did not throw.
        return true;
    }

    /// <summary>
    /// Creates a shortcut file to a path-filename combination.
    /// </summary>
    /// <param name="pathToPlaceShortcut">Path to place the shortcut file.</param>
    /// <param name="fileNameWithExtension">File name with extension.</param>
    /// <param name="url">URL.</param>
    private static void CreateShortcutUrl(string pathToPlaceShortcut, string fileNameWithExtension, Uri url)
    {
        // ReSharper disable once AssignNullToNotNullAttribute
        using (var writer = new StreamWriter(Path.Combine(pathToPlaceShortcut, fileNameWithExtension)))
        {
            // This is the INI-style internet-shortcut format; AbsoluteUri supplies the escaped,
            // absolute form of the URL. An existing file of the same name is overwritten.
            writer.WriteLine("[InternetShortcut]");
            writer.WriteLine("URL=" + url.AbsoluteUri);
            writer.Flush();
        }
    }

    /// <summary>
    /// Creates a shortcut file to a a file given by its path, name and the arguments to be passed to it when called.
    /// This is used for web pages, executables or associations within Windows Registry.
    /// See HelpFile.
    /// </summary>
    /// <param name="pathToPlaceShortcut">The path to put the shortcut at.</param>
    /// <param name="fileNameWithExtension">File name with extension.</param>
    /// <param name="filePath">Path and filename to the file the shortcut file links to.</param>
    /// <param name="description">Description for the shortcut.</param>
    /// <param name="arguments">Arguments to pass to the target program called when the shortcut is clicked.</param>
    /// <param name="iconLocation">Icon file with path for the shortcut.</param>
    private static void CreateShortcutFile(string pathToPlaceShortcut, string fileNameWithExtension, string filePath, string description, string arguments = null, string iconLocation = null)
    {
        // Initialize Windows Script Host.
        var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

        // ReSharper disable once PossibleNullReferenceException
        var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Path.Combine(pathToPlaceShortcut, fileNameWithExtension));

        // The working directory is the folder holding the shortcut, not the folder of the target.
        shortcut.WorkingDirectory = pathToPlaceShortcut;

        // A null icon leaves the shortcut showing the target's own icon.
        if (iconLocation != null)
        {
            shortcut.IconLocation = iconLocation;
        }

        shortcut.Description = description;
        shortcut.TargetPath = filePath;
        // When arguments is null the target is started without arguments.
        if (arguments != null)
        {
            shortcut.Arguments = arguments;
        }

        // Save writes the .lnk file and replaces any existing file of that name.
        shortcut.Save();
    }

    /// <summary>
    /// Deletes the .url and .lnk files within the start menu folder.
    /// </summary>
    public static void CleanStartMenuShortcuts()
    {
        // A missing folder means there is nothing to clean, so the call is a no-op.
        if (!Directory.Exists(Program.PathToStartMenu))
        {
            return;
        }

        var directory = new DirectoryInfo(Program.PathToStartMenu);

        // GetFiles lists only top-level files; subfolders and their contents are left alone.
        var files = directory.GetFiles();

        for (int i = 0; i < files.Length; i++)
        {
            var file = files[i];
            // The comparison ignores case, so ".LNK" matches too; files with any other extension
            // are kept. A failing Delete throws to the caller.
            if (file.Extension.Equals(".url", StringComparison.OrdinalIgnoreCase) || file.Extension.Equals(".lnk", StringComparison.OrdinalIgnoreCase))
            {
                file.Delete();
            }
        }
    }

    /// <summary>
    /// Deletes the start menu folder with all its contents.
    /// </summary>
    internal static void RemoveStartMenuFolder()
    {
        // The recursive delete also removes files that CleanStartMenuShortcuts would keep.
        if (Directory.Exists(Program.PathToStartMenu))
        {
            try
            {
                Directory.Delete(Program.PathToStartMenu, true);
            }
            catch (IOException ex)
            {
                // Only IOException is caught and logged; other exceptions, such as
                // UnauthorizedAccessException, reach the caller.
                EventLogger.WriteException(ex);
            }
        }
    }
}
