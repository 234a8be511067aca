/*
 * Runs the work behind the setup dialogs' buttons against an IIS configuration file named through
 * INETSRV_CONFIG and against the site's database. The constructor deletes that file before each
 * test, so each test starts from the default "Default Web Site" and "DefaultAppPool" that the
 * assertions expect. The website tests call ConfigWebSite's checks and CreateInIis, then read the
 * results back through ServerManager and StoredSetup. The uninstall test runs appcmd copied onto
 * PATH. The form tests reach private handlers and fields by reflection and call them in the order
 * the form's workers would.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cysaren.WebAccess.Mvc.CustomSetup;
using Cysaren.WebAccess.Mvc.CustomSetup.Exceptions;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;
using Microsoft.Web.Administration;
using Xunit;

namespace Cysaren.Tests
{
    // The work behind the setup dialogs' buttons, against the IIS stand-in and the site's database.
    public class SetupDialogTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so these steps run before each one.
        /// </summary>
        public SetupDialogTests()
        {
            // Init is empty; calling it makes TestEnvironment's static constructor run first,
            // which sets the data root and writes the web access config.
            TestEnvironment.Init();
            string lConfig = Path.Combine(TestEnvironment.Root, "dialogs-applicationHost.config");
            // This class uses its own configuration file name, so the IIS tests in SetupTests,
            // which use "applicationHost.config", never see its sites.
            Environment.SetEnvironmentVariable("INETSRV_CONFIG", lConfig);
            // Deleting the file drops the sites of the previous test; File.Delete does nothing
            // when the file is absent.
            File.Delete(lConfig);
        }

        [Fact]
        public void ConfigureWebsiteCreatesTheSiteOrTheAppAndStoresWhatTheLaterStepsRead()
        {
            // A site of its own (CustomWebsite true) with an empty AppName, so the application is
            // the site root.
            var lSite = new ConfigIis { CustomWebsite = true, WebSiteName = "WebAccess", AppName = string.Empty, Protocol = "http", Address = "*", Port = "8081", HostName = "webaccess.test" };
            // By the format checked in the next test, CheckBinding returns "*:8081:webaccess.test"
            // here.
            ConfigWebSite.CreateInIis(lSite, ConfigWebSite.CheckBinding("WebAccess", "*", "8081", "webaccess.test"), false);
            ConfigWebSite.StoreConfiguration(lSite);
            // ReadXmlFile reports whether the file written by StoreConfiguration could be read;
            // StoredSetup.Cached then holds its contents.
            Assert.True(StoredSetup.ReadXmlFile());
            // The site id and app name are taken from the stored file, so this lookup only
            // succeeds when StoreConfiguration wrote what later steps read.
            ConfigIis lStored = ConfigWebSite.GetWebsiteById(StoredSetup.Cached.ConfigIIS.WebSiteId, StoredSetup.Cached.ConfigIIS.AppName);
            // With an empty AppName the path is just "/", and port 8081 stays in the URI.
            Assert.Equal(new Uri("http://webaccess.test:8081/"), lStored.GetUri());
            Assert.Equal(ConfigWebSite.GetParentOfAppDirectory(), lStored.InstallDir);
            Assert.Equal(ConfigWebSite.cAppPoolName, lStored.AppPool);
            Assert.True(lStored.CustomWebsite);

            // In an existing site: the application and its binding are added once, also when applied again.
            var lApp = new ConfigIis { CustomWebsite = false, WebSiteName = "Default Web Site", AppName = "WebAccess", Protocol = "http", Address = "127.0.0.1", Port = "80", HostName = string.Empty };
            string lBinding = ConfigWebSite.CheckBinding(lApp.WebSiteName, "127.0.0.1", "80", string.Empty);
            Assert.False(ConfigWebSite.AppExists(lApp.WebSiteName, lApp.AppName));
            ConfigWebSite.CreateInIis(lApp, lBinding, false);
            Assert.True(ConfigWebSite.AppExists(lApp.WebSiteName, lApp.AppName));
            // This is a second call with the same site and binding; the assertions below show no
            // second application, binding or pool was added.
            ConfigWebSite.CreateInIis(lApp, lBinding, true);
            using (var lManager = new ServerManager())
            {
                Site lDefault = lManager.Sites["Default Web Site"];
                Assert.Equal(new[] { "/", "/WebAccess" }, lDefault.Applications.Select(a => a.Path));
                // The default binding comes first and the added one second, with no duplicate.
                Assert.Equal(new[] { "*:80:", "127.0.0.1:80:" }, lDefault.Bindings.Select(b => b.BindingInformation));
                // One pool, although CreateInIis ran three times in this test.
                Assert.Equal(1, lManager.ApplicationPools.Count(p => p.Name == ConfigWebSite.cAppPoolName));
            }
            // Site id 1 is the default site; "WebAccess" adds the path, and Uri drops port 80
            // because it is the http default.
            Assert.Equal(new Uri("http://127.0.0.1/WebAccess/"), ConfigWebSite.GetWebsiteById(1, "WebAccess").GetUri());
        }

        [Fact]
        public void ConfigureWebsiteRefusesInvalidHostNamesBindingsAndSiteNames()
        {
            // An empty host name passes without an exception.
            ConfigWebSite.CheckHostName(string.Empty);
            // Underscores are accepted.
            ConfigWebSite.CheckHostName("web_access.example.test");
            // These are refused: a space, a leading hyphen, an empty label between two dots, and a
            // 64-character label, one over the DNS limit of 63.
            foreach (string lHost in new[] { "bad host", "-web.test", "web..test", new string('a', 64) })
                Assert.Throws<InvalidHostNameException>(() => ConfigWebSite.CheckHostName(lHost));

            // The accepted binding comes back as address:port:host.
            Assert.Equal("*:8080:web.test", ConfigWebSite.CheckBinding("New", "*", "8080", "web.test"));
            // These are refused: port 0, a port that isn't a number, an address with a 300 octet,
            // and "*:80:", which the default site already holds.
            foreach (string[] lBinding in new[] { new[] { "*", "0", "web.test" }, new[] { "*", "http", "web.test" }, new[] { "300.1.1.1", "80", "" }, new[] { "*", "80", "" } })
                Assert.Throws<InvalidBindingInformationException>(() => ConfigWebSite.CheckBinding("New", lBinding[0], lBinding[1], lBinding[2]));
            // A binding of another site is taken; the site's own may be used again.
            using (var lManager = new ServerManager())
            {
                // Gives the default site a host-name binding, so the same binding counts as taken
                // for the site "New".
                lManager.Sites["Default Web Site"].Bindings.Add("*:80:web.test", "http");
                lManager.CommitChanges();
            }
            Assert.Throws<InvalidBindingInformationException>(() => ConfigWebSite.CheckBinding("New", "*", "80", "web.test"));
            // The owning site may reuse its own binding; no exception is expected.
            ConfigWebSite.CheckBinding("Default Web Site", "*", "80", "web.test");

            ConfigWebSite.CheckNewSiteName("WebAccess");
            // These are refused: an empty name, a name with a slash, and an existing site's name
            // written in another case.
            foreach (string lName in new[] { "", "Web/Access", "default web site" })
                Assert.Throws<ArgumentException>(() => ConfigWebSite.CheckNewSiteName(lName));
        }

        [Fact]
        public void UninstallRemovesThePoolTheAppAndTheSiteThroughAppcmd()
        {
            // The setup starts appcmd as "\inetsrv\appcmd.exe": Mono looks that name up in PATH, then runs inetsrv/appcmd.exe
            // of that folder (README, stubs/WebAdministration).
            string lFolder = TestEnvironment.NewFolder("appcmd");
            // The folder PATH will point at.
            Directory.CreateDirectory(Path.Combine(lFolder, "inetsrv"));
            // The appcmd names include one literally containing backslashes; on Unix that is a
            // single file name, not a path, so it lands directly in the folder. The administration
            // library is copied beside each appcmd.
            foreach (string lFile in new[] { "\\inetsrv\\appcmd.exe", "inetsrv/appcmd.exe", "inetsrv/Microsoft.Web.Administration.dll", "Microsoft.Web.Administration.dll" })
            {
                // The source is the last segment after backslashes become slashes, so both appcmd
                // copies come from appcmd.exe in the test output folder.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(lFile.Replace('\\', '/'))), Path.Combine(lFolder, lFile), true);
                // Marks each copy executable and waits, so the permissions are set before anything
                // starts it.
                Process.Start("chmod", "755 \"" + Path.Combine(lFolder, lFile) + "\"").WaitForExit();
            }
            // Prepending the folder makes it the first place searched.
            Environment.SetEnvironmentVariable("PATH", lFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            using (var lManager = new ServerManager())
            {
                // Creates the pool, the app in the default site, and a separate site that the
                // three uninstall calls remove.
                lManager.ApplicationPools.Add(ConfigWebSite.cAppPoolName);
                lManager.Sites["Default Web Site"].Applications.Add("/WebAccess", "/srv/webaccess");
                lManager.Sites.Add("WebAccess", "http", "*:8081:", "/srv/webaccess");
                lManager.CommitChanges();
            }

            // Each call returns appcmd's exit code, which is 0 on success.
            Assert.Equal(0, UninstallKeepSettings.IisRemoveAppPool(ConfigWebSite.cAppPoolName));
            Assert.Equal(0, UninstallKeepSettings.IisRemoveApp("Default Web Site", "WebAccess"));
            Assert.Equal(0, UninstallKeepSettings.IisRemoveWebSite("WebAccess"));
            // Removing a site that no longer exists gives a nonzero code.
            Assert.NotEqual(0, UninstallKeepSettings.IisRemoveWebSite("WebAccess"));
            using (var lManager = new ServerManager())
            {
                // Only the default pool, site and root application remain.
                Assert.Equal(new[] { "DefaultAppPool" }, lManager.ApplicationPools.Select(p => p.Name));
                Assert.Equal(new[] { "Default Web Site" }, lManager.Sites.Select(s => s.Name));
                Assert.Equal(new[] { "/" }, lManager.Sites["Default Web Site"].Applications.Select(a => a.Path));
            }
        }

        // Here DISM is missing (no \DISM.exe), so the feature state check and an enable both fail: the dialog must not
        // pass that as every feature enabled, nor mark the feature done, nor end the activation as complete.
        [Fact]
        public void ActivateWindowsFeaturesShowsAFailedCheckOrEnableAsAFailure()
        {
            using (var lForm = new ActivateWindowsFeatures())
            {
                const BindingFlags cPrivate = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                // Invokes a private handler with a null sender and the given event args. It
                // returns the handler's own exception, unwrapped from TargetInvocationException,
                // or null when the handler didn't throw.
                Func<string, object, Exception> lRun = (pHandler, pArgs) =>
                {
                    try { typeof(ActivateWindowsFeatures).GetMethod(pHandler, cPrivate).Invoke(lForm, new[] { null, pArgs }); return null; }
                    catch (TargetInvocationException ex) { return ex.InnerException; }
                };
                Func<string, object> lField = pName => typeof(ActivateWindowsFeatures).GetField(pName, cPrivate).GetValue(lForm);

                // The check worker throws, rather than returning a result, when DISM is missing.
                Exception lCheck = lRun("OnBackgroundWorkerDoWork", new System.ComponentModel.DoWorkEventArgs(null));
                Assert.IsType<DismNotFoundException>(lCheck);
                // Passes the exception as the completed args' Error, as a BackgroundWorker does
                // after its DoWork threw.
                lRun("OnBackgroundWorkerCompleted", new System.ComponentModel.RunWorkerCompletedEventArgs(null, lCheck, false));
                Assert.False((bool)lField("activationCompleted"));
                // The label shows the exception's message.
                Assert.Equal(lCheck.Message, ((Label)lField("TextState")).Text);

                // Moves the first known feature into the disabled list, so the enable worker has
                // one feature to enable.
                object lFeature = ((System.Collections.IList)lField("WindowsFeatures"))[0];
                ((System.Collections.IList)lField("WindowsFeaturesDisabled")).Add(lFeature);
                Exception lEnable = lRun("backgroundWorkerActivateWindowsFeature", new System.ComponentModel.DoWorkEventArgs(null));
                Assert.IsType<DismNotFoundException>(lEnable);
                lRun("activateFeaturesComplete", new System.ComponentModel.RunWorkerCompletedEventArgs(null, lEnable, false));
                // The failed enable is not counted as processed.
                Assert.Equal(0, (int)lField("processedFeatures"));
                Assert.False((bool)lField("activationCompleted"));
            }
        }

        [Fact]
        public async Task AdminRoleAddsAnAccountOnceAndSavesItToTheAdministratorRole()
        {
            SessionTests.Database();
            var lWrapper = new FirebirdWrapper();
            // The Administrator role whose AD accounts the form saves; it is reset in finally.
            Role lAdministrators = lWrapper.GetRoleByName(FirebirdWrapper.BuildInRoles.Administrator);
            // A form installs its synchronization context on the thread; with no message loop here, later awaits would hang.
            SynchronizationContext lContext = SynchronizationContext.Current;
            try
            {
                // The search result the user selects, applied twice, then Save: the form's own handlers.
                using (var lForm = new AdminRole(false))
                {
                    const BindingFlags cPrivate = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                    // The list the user picks search results from.
                    var lResults = (ListBox)typeof(AdminRole).GetField("searchResultList", cPrivate).GetValue(lForm);
                    // Accounts is static (read with a null instance), so it is cleared to drop
                    // accounts left by earlier forms.
                    var lAccounts = (List<AdAccount>)typeof(AdminRole).GetField("Accounts", cPrivate).GetValue(null);
                    lAccounts.Clear();
                    // Applies the same selection twice to show it is added only once.
                    foreach (int lTrial in new[] { 1, 2 })
                    {
                        // Single throws unless Find returns exactly one account for "Storage".
                        lResults.Items.Add(AdHandler.Find("Storage").Single());
                        lResults.SelectedIndex = 0;
                        typeof(AdminRole).GetMethod("BttnApplySelected_Click", cPrivate).Invoke(lForm, new object[] { null, EventArgs.Empty });
                    }
                    Assert.Equal(new[] { "Storage" }, lAccounts.Select(a => a.SamAccountName));
                    typeof(AdminRole).GetMethod("BtnSave_Click", cPrivate).Invoke(lForm, new object[] { null, EventArgs.Empty });
                }
                // Restores the context before awaiting, so the continuation doesn't wait on the
                // form's message loop.
                SynchronizationContext.SetSynchronizationContext(lContext);
                // The saved association is read back from the database, not from the form.
                Assert.Equal(new[] { "Storage" }, (await lWrapper.GetAdAccountsRoleAssoc(lAdministrators.Id)).Select(a => a.SamAccountName));
            }
            finally
            {
                // Runs even when an assert fails: clears the role's accounts and saves that, so
                // other tests find the Administrator role without accounts.
                SynchronizationContext.SetSynchronizationContext(lContext);
                lAdministrators.AdAccounts.Clear();
                lWrapper.InsertOrUpdateRoleAdAccountsAssoc(lAdministrators);
            }
        }
    }
}
