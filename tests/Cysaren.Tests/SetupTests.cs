/*
 * Runs the setup program's switches through Program.Main in this process, or as a separate mono
 * process when the machine registry has to differ per case. The tests check the files, IIS
 * configuration and exit behaviour each switch leaves behind. StoredSetupFile writes the stored
 * setup XML that the IIS test puts in place before it calls the helpers and the recycle switch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Cysaren.WebAccess.Mvc.CustomSetup;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;
using Microsoft.Web.Administration;
using Xunit;

namespace Cysaren.Tests
{
    // The setup's switches run through Program.Main as the installer starts them (an X display is needed: Xvfb).
    public class SetupTests
    {
        public SetupTests()
        {
            TestEnvironment.Init();
            // Main can leave an exit code on the process; resetting it stops one test's code from
            // carrying into the next.
            Environment.ExitCode = 0;
        }

        /// <summary>What "Configure your website" leaves in the stored setup file.</summary>
        internal static void StoredSetupFile(string pFolder, string pAdminLogin, string pBuildTarget)
        {
            Directory.CreateDirectory(pFolder);
            // Site id 1 with app "WebAccess" and customWebsite False describes an application
            // inside the default site; the login and build target are written as given.
            File.WriteAllText(Path.Combine(pFolder, "StoredSetup.xml"),
                "<Dialogs><ConfigIIS webSiteName=\"Default Web Site\" webSiteId=\"1\" appName=\"WebAccess\" appPool=\"" + ConfigWebSite.cAppPoolName + "\" customWebsite=\"False\" />"
                + "<AdminRole name=\"" + pAdminLogin + "\" /><AppData version=\"1.0\" buildtarget=\"" + pBuildTarget + "\" /></Dialogs>");
        }

        [Fact]
        public void CreateWebConfigRestoresTheBackup()
        {
            string lRoot = TestEnvironment.NewFolder("site");
            // Points the application root at a fresh folder; finally resets it so later tests
            // don't use this folder.
            AppModel.ApplicationRootPath = lRoot;
            try
            {
                File.WriteAllText(Path.Combine(lRoot, "Web.config.bak"), "<configuration>backup</configuration>");
                File.WriteAllText(Path.Combine(lRoot, "Web.config"), "<configuration>edited</configuration>");
                // The switch replaces the edited Web.config with the contents of Web.config.bak.
                Program.Main(new[] { "/CREATEWEBCONFIG" });
                Assert.Equal("<configuration>backup</configuration>", File.ReadAllText(Path.Combine(lRoot, "Web.config")));
            }
            finally
            {
                AppModel.ApplicationRootPath = null;
            }
        }

        [Fact]
        public void IisHelpersFindUpdateAndRecycleTheSiteInTheIisConfiguration()
        {
            string lConfig = Path.Combine(TestEnvironment.Root, "applicationHost.config");
            // Selects a fresh IIS configuration for this test, deleted first so it starts from the
            // default site only.
            Environment.SetEnvironmentVariable("INETSRV_CONFIG", lConfig);
            File.Delete(lConfig);
            using (var lManager = new ServerManager())
            {
                // The default site holds id 1, so this site gets id 2, as checked below.
                Site lSite = lManager.Sites.Add("WebAccess Site", "http", "*:8080:", "/srv/old");
                // Starting at NetworkService makes the later change to ApplicationPoolIdentity
                // visible.
                lManager.ApplicationPools.Add(ConfigWebSite.cAppPoolName).ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
                lSite.Applications.Add("/WebAccess", "/srv/old").ApplicationPoolName = ConfigWebSite.cAppPoolName;
                lManager.CommitChanges();
            }
            StoredSetupFile(AppModel.cPathInProgramData, ".\\admin", "Full");

            Assert.Equal(2, ConfigWebSite.GetWebSiteIdByName("WebAccess Site"));
            // An unknown site name gives 0.
            Assert.Equal(0, ConfigWebSite.GetWebSiteIdByName("Other"));
            // The lookup matches "/srv/old" even when the path is given with a trailing slash.
            Assert.Equal(2, ConfigWebSite.GetWebSiteIdByPhysicalPath("/srv/old/"));

            // Moves the application to "/srv/new"; the site root keeps "/srv/old", as the check
            // below shows.
            ConfigWebSite.IisUpdateApp("WebAccess Site", ConfigWebSite.cAppPoolName, "/srv/new");
            ConfigIis lApp = ConfigWebSite.GetWebsiteById(2, "WebAccess");
            Assert.Equal("/srv/new", lApp.InstallDir);
            Assert.Equal(new Uri("http://localhost:8080/WebAccess/"), new ConfigIis { HostName = "localhost", Protocol = lApp.Protocol, Port = lApp.Port, AppName = lApp.AppName }.GetUri());
            // A null app name selects the site's root application.
            Assert.Equal("/srv/old", ConfigWebSite.GetWebsiteById(2, null).InstallDir);

            Assert.Equal("NetworkService", ConfigWebSite.GetAppPoolIdentityType(ConfigWebSite.cAppPoolName));
            ConfigWebSite.EnsureAppPoolIdentity(ConfigWebSite.cAppPoolName, ProcessModelIdentityType.ApplicationPoolIdentity);
            Assert.Equal("ApplicationPoolIdentity", ConfigWebSite.GetAppPoolIdentityType(ConfigWebSite.cAppPoolName));
            // A pool that doesn't exist gives null instead of an exception.
            Assert.Null(ConfigWebSite.GetAppPoolIdentityType("Missing"));

            // Only the WebAccess pool is recycled; DefaultAppPool keeps no LastRecycle.
            Program.Main(new[] { "/RECYCLEAPPPOOL" });
            using (var lManager = new ServerManager())
            {
                Assert.NotNull(lManager.ApplicationPools[ConfigWebSite.cAppPoolName].LastRecycle);
                Assert.Null(lManager.ApplicationPools["DefaultAppPool"].LastRecycle);
            }
        }

        // The check reads the machine's registry, so each case runs the program with a registry of its own.
        static Process CheckDotNet(string pVersion)
        {
            // Each version gets its own registry folder, so cases don't read each other's values.
            string lRegistry = TestEnvironment.NewFolder("registry-" + pVersion);
            // UseShellExecute must be false for the environment variables set below to reach the
            // process.
            var lInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomSetup.exe") + "\" /CHECKDOTNET45") { UseShellExecute = false };
            lInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = lRegistry;
            lInfo.EnvironmentVariables["CYSAREN_DATA_ROOT"] = AppModel.DataRoot;
            // This folder layout maps the key HKLM\SOFTWARE\Microsoft\NET Framework
            // Setup\NDP\v4\Full in lower case.
            string lValues = Path.Combine(lRegistry, "LocalMachine", "software", "microsoft", "net framework setup", "ndp", "v4", "full");
            Directory.CreateDirectory(lValues);
            // Writes the key's Version value as a string, for example "4.8.04084".
            File.WriteAllText(Path.Combine(lValues, "values.xml"), "<values><value name=\"Version\" type=\"string\">" + pVersion + "</value></values>");
            return Process.Start(lInfo);
        }

        [Fact]
        public void CheckDotNetPassesFrom48AndShowsTheErrorBelow()
        {
            using (Process lCurrent = CheckDotNet("4.8.04084"))
            {
                // Waits at most 30 seconds; a current version exits by itself with code 0.
                Assert.True(lCurrent.WaitForExit(30000));
                Assert.Equal(0, lCurrent.ExitCode);
            }
            using (Process lOld = CheckDotNet("4.7.2"))
            {
                // The error dialog waits for its OK button, and only then the installer failure code is set.
                Assert.False(lOld.WaitForExit(5000));
                // Killing the process keeps the open dialog from outliving the test.
                lOld.Kill();
            }
        }
    }
}
