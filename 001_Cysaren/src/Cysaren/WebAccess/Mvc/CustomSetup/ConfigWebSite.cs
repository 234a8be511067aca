/*
 * "Configure your website": the dialog that puts the web access into IIS, and the IIS helpers the other
 * setup steps use (site lookup, paths, application pool identity and recycling, folder and DCOM permissions).
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cysaren.WebAccess.Mvc.CustomSetup.Classes;
using Cysaren.WebAccess.Mvc.CustomSetup.Exceptions;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Service;
using Microsoft.Web.Administration;
using Binding = Microsoft.Web.Administration.Binding;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public partial class ConfigWebSite : BaseForm
    {
        /// <summary>The application pool the setup creates for the web access.</summary>
        public const string cAppPoolName = "SpaceObServerWebAccess";

        /// <summary>
        /// Account domain of IIS application pool identities; AppPoolUser puts it before the pool
        /// name, and AccountSid cuts it off again before hashing the name.
        /// </summary>
        private const string cAppPoolPrefix = "IIS AppPool\\";

        /// <summary>The characters IIS refuses in a site name.</summary>
        private const string cInvalidSiteNameCharacters = "\\/?;:@&=+$,|\"<>*";

        /// <summary>The binding address for all addresses of the machine ("All unassigned").</summary>
        private const string cAllUnassigned = "*";

        /// <summary>
        /// One DNS label of 1 to 63 characters: the first and last are a letter, digit or
        /// underscore, inner ones may also be '-'. "web-01" matches; "-web", "web-" and the empty
        /// label left by "a..b" or a trailing dot do not.
        /// </summary>
        private static readonly Regex cHostNameLabel = new Regex("^[A-Za-z0-9_]([A-Za-z0-9_-]{0,61}[A-Za-z0-9_])?$");

        /// <summary>
        /// The controls are built in code at fixed pixel positions; this radio starts checked, so
        /// the dialog opens in the mode that adds an application to an existing site.
        /// </summary>
        private readonly RadioButton radioExistantWebSite = new RadioButton { Location = new Point(12, 12), Size = new Size(460, 22), Checked = true };
        private readonly ComboBox comboWebSites = new ComboBox { Location = new Point(180, 38), Size = new Size(292, 22), DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The application name starts out as the pool name, which BttnNext_Click turns into the
        /// path "/" plus that name unless the user changes it.
        /// </summary>
        private readonly TextBox textAppName = new TextBox { Location = new Point(180, 66), Size = new Size(292, 22), Text = cAppPoolName };
        private readonly RadioButton radioCustomWebsite = new RadioButton { Location = new Point(12, 98), Size = new Size(460, 22) };
        /// <summary>
        /// Editable only in the new-site mode; the CheckedChanged handler in the constructor
        /// switches it.
        /// </summary>
        private readonly TextBox textWebSiteName = new TextBox { Location = new Point(180, 124), Size = new Size(292, 22), Enabled = false };
        private readonly ComboBox comboProtocol = new ComboBox { Location = new Point(12, 190), Size = new Size(80, 22), DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Left in the editable drop-down style, so an address not in the list can be typed;
        /// CheckBinding judges it later.
        /// </summary>
        private readonly ComboBox comboIpAddress = new ComboBox { Location = new Point(100, 190), Size = new Size(250, 22) };
        private readonly TextBox textPort = new TextBox { Location = new Point(358, 190), Size = new Size(114, 22) };
        private readonly TextBox textHostName = new TextBox { Location = new Point(12, 240), Size = new Size(460, 22) };
        private readonly Button bttnNext = new Button { Location = new Point(316, 278), Size = new Size(75, 25) };
        private readonly Button bttnCancel = new Button { Location = new Point(397, 278), Size = new Size(75, 25) };

        /// <summary>
        /// Fills the choices from the machine's addresses and the IIS sites, then selects a site,
        /// whose event fills the binding fields; the handlers are wired before that selection so it
        /// reaches ShowBinding.
        /// </summary>
        public ConfigWebSite()
        {
            Text = Setup.GetConfigureTheWebSite();
            ClientSize = new Size(484, 315);
            StartPosition = FormStartPosition.CenterScreen;
            radioExistantWebSite.Text = Setup.GetRadioExistantWebSite();
            radioCustomWebsite.Text = Setup.GetRadioCustomWebsite();
            bttnNext.Text = Setup.GetNext();
            bttnCancel.Text = Setup.GetCancel();
            Controls.AddRange(new Control[]
            {
                radioExistantWebSite, FieldLabel(Setup.GetWebSitesComboLabel(), 30, 41), comboWebSites, FieldLabel(Setup.GetApplicationName(), 30, 69), textAppName,
                radioCustomWebsite, FieldLabel(Setup.GetWebsiteName(), 30, 127), textWebSiteName,
                FieldLabel(Setup.GetBinding(), 12, 150), FieldLabel(Setup.GetType(), 12, 170), FieldLabel(Setup.GetIpAddress(), 100, 170), FieldLabel(Setup.GetPort(), 358, 170),
                comboProtocol, comboIpAddress, textPort, FieldLabel(Setup.GetHostName(), 12, 220), textHostName, bttnNext, bttnCancel
            });
            AcceptButton = bttnNext;
            // Only these two protocols can be chosen; ShowBinding selects a site's protocol by its
            // text.
            comboProtocol.Items.AddRange(new object[] { "http", "https" });
            // "*" comes first as the entry for all unassigned addresses, followed by each address
            // NetworkLib reports.
            comboIpAddress.Items.Add(cAllUnassigned);
            comboIpAddress.Items.AddRange(NetworkLib.GetIpAddresses().Select(a => (object)a.ToString()).ToArray());
            using (var lManager = new ServerManager())
            {
                // Only the names are kept; this ServerManager is disposed right after, and each
                // later query opens its own.
                comboWebSites.Items.AddRange(lManager.Sites.Select(s => (object)s.Name).ToArray());
            }

            // One handler serves both radios: they share a container, so checking one unchecks the
            // other, and the change on this one fires in both directions.
            radioCustomWebsite.CheckedChanged += (pSender, pArgs) =>
            {
                comboWebSites.Enabled = textAppName.Enabled = radioExistantWebSite.Checked;
                textWebSiteName.Enabled = radioCustomWebsite.Checked;
            };
            // Selecting an existing site shows its first binding as a starting point for the
            // fields.
            comboWebSites.SelectedIndexChanged += (pSender, pArgs) => ShowBinding((string)comboWebSites.SelectedItem);
            bttnNext.Click += BttnNext_Click;
            bttnCancel.Click += BttnCancel_Click;
            // Setting SelectedIndex raises SelectedIndexChanged and so ShowBinding. Without any
            // site only the new-site mode is possible, and checking it runs the handler above,
            // which enables the name box.
            if (comboWebSites.Items.Count > 0)
            {
                comboWebSites.SelectedIndex = 0;
            }
            else
            {
                radioCustomWebsite.Checked = true;
                // With no site to read from, the fields get the plain defaults.
                ShowBinding(null);
            }
        }

        /// <summary>
        /// AutoSize lets each label take the width of its localized text.
        /// </summary>
        private static Label FieldLabel(string pText, int pX, int pY)
        {
            return new Label { Text = pText, Location = new Point(pX, pY), AutoSize = true };
        }

        /// <summary>Fills the binding fields with the site's first binding, or with a plain http binding.</summary>
        private void ShowBinding(string pWebSiteName)
        {
            using (var lManager = new ServerManager())
            {
                // No name, a site that is gone or a site without bindings leave lBinding null, and
                // every field below falls back: http, "*", port 80, no host name.
                Binding lBinding = pWebSiteName == null ? null : lManager.Sites[pWebSiteName]?.Bindings.FirstOrDefault();
                comboProtocol.SelectedItem = lBinding?.Protocol ?? "http";
                // An empty address is shown as "*", the entry for all unassigned addresses.
                comboIpAddress.Text = string.IsNullOrEmpty(lBinding?.Address) ? cAllUnassigned : lBinding.Address;
                textPort.Text = lBinding?.Port.ToString(CultureInfo.InvariantCulture) ?? "80";
                textHostName.Text = lBinding?.Host ?? string.Empty;
            }
        }

        /// <summary>
        /// Collects the fields into settings, checks host name, binding and site or application in
        /// that order, changes IIS, then stores the settings and closes; a failed check or IIS
        /// error keeps the dialog open for another try.
        /// </summary>
        private void BttnNext_Click(object pSender, EventArgs pArgs)
        {
            // The settings keep no address for "*", the binding does.
            string lAddress = comboIpAddress.Text.Trim();
            // In existing-site mode with nothing selected, SelectedItem is null and ?.Trim keeps
            // WebSiteName null, which the checks below report. The application name loses its
            // slashes, so "/webaccess/" becomes "webaccess"; a new site runs at its root and has
            // none.
            var lConfig = new ConfigIis
            {
                CustomWebsite = radioCustomWebsite.Checked,
                WebSiteName = (radioCustomWebsite.Checked ? textWebSiteName.Text : (string)comboWebSites.SelectedItem)?.Trim(),
                AppName = radioCustomWebsite.Checked ? string.Empty : textAppName.Text.Trim().Trim('/'),
                Protocol = (string)comboProtocol.SelectedItem,
                Address = lAddress,
                Port = textPort.Text.Trim(),
                HostName = textHostName.Text.Trim()
            };
            // Set only when the user agrees to reuse an existing application; CreateInIis then
            // reconfigures that application instead of adding one.
            bool lApplyToApp = false;
            try
            {
                CheckHostName(lConfig.HostName);
                // The chosen site's name is passed so that an existing site's own binding does not
                // count as taken.
                string lBindingInformation = CheckBinding(lConfig.WebSiteName, lAddress, lConfig.Port, lConfig.HostName);
                if (lConfig.CustomWebsite)
                {
                    CheckNewSiteName(lConfig.WebSiteName);
                }
                else if (lConfig.WebSiteName == null || lConfig.AppName.Length == 0)
                {
                    // The message is either the required-site text or, for a missing application
                    // name, the application name label text itself.
                    throw new ArgumentException(lConfig.WebSiteName == null ? Setup.GetExistingWebsiteRequired() : Setup.GetApplicationName());
                }
                else if (AppExists(lConfig.WebSiteName, lConfig.AppName))
                {
                    // Answering No returns with nothing changed and the dialog still open.
                    if (MessageBox.Show(Setup.GetAppExistWannaApply(), Setup.GetConfigureTheWebSite(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }

                    lApplyToApp = true;
                }

                // Runs only after every check passed; IIS sees nothing until CreateInIis commits.
                CreateInIis(lConfig, lBindingInformation, lApplyToApp);
            }
            catch (Exception lException) when (lException is InvalidHostNameException || lException is InvalidBindingInformationException || lException is ArgumentException)
            {
                // Failed checks are shown as warnings captioned by exception type, and are not
                // logged. Any ArgumentException counts, including one raised inside CreateInIis.
                string lCaption = lException is InvalidHostNameException ? Setup.GetInvalidHostname()
                    : lException is InvalidBindingInformationException ? Setup.GetInvalidBindingInformation() : Setup.GetConfigureTheWebSite();
                MessageBox.Show(lException.Message, lCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            catch (Exception lException)
            {
                // Other failures, mostly from IIS, go to the event log; the caption tells a new
                // site from an application.
                EventLogger.WriteException(lException);
                MessageBox.Show(lException.Message, lConfig.CustomWebsite ? Setup.GetErrorWhileCreatingTheWebSite() : Setup.GetErrorWhileCreatingTheApp(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Reached only after IIS was changed. Failing to save leaves IIS configured but marks
            // the run failed through the exit code; the dialog closes in either case.
            try
            {
                StoreConfiguration(lConfig);
            }
            catch (Exception lException) when (lException is IOException || lException is UnauthorizedAccessException)
            {
                EventLogger.WriteException(lException, Setup.GetCouldNotUpdateStoredSetupInformation());
                MessageBox.Show(Setup.GetCouldNotUpdateStoredSetupInformation(), Setup.GetConfigureTheWebSite(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The process exit code reports the failure to whatever started the setup.
                Environment.ExitCode = MsiExitCodes.cErrorInstallFailure;
            }

            Close();
        }

        private void BttnCancel_Click(object pSender, EventArgs pArgs)
        {
            // Button2 as default means No, so Enter alone does not cancel the setup.
            if (MessageBox.Show(Setup.GetDoYouWantToCancelTheSetup(), Setup.GetCancelSetup(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // Cancelling ends the setup with the same failure exit code as a failed save.
                Environment.ExitCode = MsiExitCodes.cErrorInstallFailure;
                Close();
            }
        }

        /// <summary>An empty host name passes; otherwise dot-separated labels of letters, digits, '-' and '_'.</summary>
        /// <exception cref="InvalidHostNameException">The host name is no valid DNS name.</exception>
        public static void CheckHostName(string pHostName)
        {
            // "web-01.intranet" passes; "web..intranet" fails on its empty label, and so does
            // anything over 255 characters. Null and empty are no error: the binding then has no
            // host, which CheckBinding allows only with a fixed address.
            if (!string.IsNullOrEmpty(pHostName) && (pHostName.Length > 255 || !pHostName.Split('.').All(l => cHostNameLabel.IsMatch(l))))
            {
                throw new InvalidHostNameException(Setup.GetHostNameInvalidEnterValidHostname());
            }
        }

        /// <summary>
        /// The binding information "address:port:host name" of the binding; it must name a host or an address and no
        /// other site may have it.
        /// </summary>
        /// <exception cref="InvalidBindingInformationException">The binding is invalid or taken.</exception>
        public static string CheckBinding(string pWebSiteName, string pAddress, string pPort, string pHostName)
        {
            // NumberStyles.None admits digits only: " 80", "+80" and "8,080" fail, as do 0 and
            // 70000 by range. The address must be "*" or parse as an IPv4 or IPv6 address.
            if (!int.TryParse(pPort, NumberStyles.None, CultureInfo.InvariantCulture, out int lPort) || lPort < 1 || lPort > 65535
                || (pAddress != cAllUnassigned && !IPAddress.TryParse(pAddress, out _)))
            {
                throw new InvalidBindingInformationException(Setup.GetPleaseConfigureAValidBinding());
            }

            // "*" without a host name is refused: such a binding gives no host or address that a
            // URL could use.
            if (pAddress == cAllUnassigned && string.IsNullOrEmpty(pHostName))
            {
                throw new InvalidBindingInformationException(Setup.GetPleaseEnterHostnameOrSelectIpAddress());
            }

            // The port is written back from the parsed number, so address A, port "080" and no
            // host give "A:80:".
            string lBindingInformation = pAddress + ":" + lPort.ToString(CultureInfo.InvariantCulture) + ":" + pHostName;
            using (var lManager = new ServerManager())
            {
                // A clash is the same string, compared ignoring case and regardless of protocol,
                // on any site whose name differs; "*:80:web" and "A:80:web" are different strings
                // and pass.
                if (lManager.Sites.Any(s => !string.Equals(s.Name, pWebSiteName, StringComparison.OrdinalIgnoreCase)
                    && s.Bindings.Any(b => string.Equals(b.BindingInformation, lBindingInformation, StringComparison.OrdinalIgnoreCase))))
                {
                    throw new InvalidBindingInformationException(Setup.GetTheBindingAlreadyExists());
                }
            }

            return lBindingInformation;
        }

        /// <exception cref="ArgumentException">The name is empty, holds a character IIS refuses or names an existing site.</exception>
        public static void CheckNewSiteName(string pWebSiteName)
        {
            if (string.IsNullOrEmpty(pWebSiteName))
            {
                throw new ArgumentException(Setup.GetPleaseEnterAWebSiteName());
            }

            // The refused characters are put into the message so the user sees which ones they
            // are.
            if (pWebSiteName.IndexOfAny(cInvalidSiteNameCharacters.ToCharArray()) >= 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Setup.GetTheSiteNameCannotContainTheFollowingCharacters(), cInvalidSiteNameCharacters));
            }

            // A non-zero id means IIS already has a site of that name.
            if (GetWebSiteIdByName(pWebSiteName) != 0)
            {
                throw new ArgumentException(Setup.GetWebsiteExistsMessage());
            }
        }

        public static bool AppExists(string pWebSiteName, string pAppName)
        {
            using (var lManager = new ServerManager())
            {
                // True when the site has an application at "/" plus the name; a missing site gives
                // false.
                return lManager.Sites[pWebSiteName]?.Applications["/" + pAppName] != null;
            }
        }

        /// <summary>
        /// Creates the setup's application pool when missing, then the new site, or the application in the existing site
        /// (an existing one only when <paramref name="pApplyToApp"/>), running from the installation folder in that pool,
        /// and adds the binding the site lacks. Fills the website's id, folder and pool into the settings.
        /// </summary>
        public static void CreateInIis(ConfigIis pConfig, string pBindingInformation, bool pApplyToApp)
        {
            // Both values go into the settings before IIS is touched, so they are set even when
            // the IIS change fails.
            pConfig.InstallDir = GetParentOfAppDirectory();
            pConfig.AppPool = cAppPoolName;
            using (var lManager = new ServerManager())
            {
                // A missing pool is added with the IIS defaults; an existing one is used as it is.
                if (lManager.ApplicationPools[cAppPoolName] == null)
                {
                    lManager.ApplicationPools.Add(cAppPoolName);
                }

                // A new site is created with its binding and its root at the installation folder;
                // otherwise the site is looked up by name.
                Site lSite = pConfig.CustomWebsite ? lManager.Sites.Add(pConfig.WebSiteName, pConfig.Protocol, pBindingInformation, pConfig.InstallDir) : lManager.Sites[pConfig.WebSiteName];
                // New site: its root application. Existing site: the existing application when
                // pApplyToApp is set, else a new one at "/" plus AppName; the ?? also adds one
                // when the lookup finds nothing.
                Microsoft.Web.Administration.Application lApplication = pConfig.CustomWebsite ? lSite.Applications["/"]
                    : (pApplyToApp ? lSite.Applications["/" + pConfig.AppName] : null) ?? lSite.Applications.Add("/" + pConfig.AppName, pConfig.InstallDir);
                lApplication.ApplicationPoolName = cAppPoolName;
                // Needed for a reused application, whose root folder may point elsewhere; for a
                // new one it repeats the path given at creation.
                lApplication.VirtualDirectories.First(v => v.Path == "/").PhysicalPath = pConfig.InstallDir;
                // A new site already carries the binding from Sites.Add, so this adds it only to
                // an existing site that lacks it with that protocol.
                if (!lSite.Bindings.Any(b => b.Protocol == pConfig.Protocol && string.Equals(b.BindingInformation, pBindingInformation, StringComparison.OrdinalIgnoreCase)))
                {
                    lSite.Bindings.Add(pBindingInformation, pConfig.Protocol);
                }

                pConfig.WebSiteId = lSite.Id;
                // All changes above live only in this ServerManager until here; an exception
                // before this line leaves IIS as it was.
                lManager.CommitChanges();
            }
        }

        /// <summary>Writes the settings as the stored setup's ConfigIIS section, keeping its other sections.</summary>
        public static void StoreConfiguration(ConfigIis pConfig)
        {
            // Without a readable file a fresh cache is started, so the other sections then hold
            // whatever CreateNewCache gives them.
            if (!StoredSetup.ReadXmlFile())
            {
                StoredSetup.CreateNewCache();
            }

            // Replaces the whole ConfigIIS section with these settings.
            StoredSetup.Cached.ConfigIIS = pConfig;
            StoredSetup.SaveXml();
        }

        /// <summary>The cached stored setup's application pool, else the setup's own.</summary>
        public static string AppPool
        {
            get
            {
                // Null when nothing has been read, there is no ConfigIIS section or it names no
                // pool; callers read the stored setup first, as ConnectionStringWinAuth does.
                string lPool = StoredSetup.Cached?.ConfigIIS?.AppPool;
                return string.IsNullOrEmpty(lPool) ? cAppPoolName : lPool;
            }
        }

        /// <summary>The account the stored setup's application pool runs as.</summary>
        public static string AppPoolUser
        {
            // For the default pool this is the prefix followed by cAppPoolName.
            get { return cAppPoolPrefix + AppPool; }
        }

        /// <summary>The installation folder: the parent of the bin folder this program runs from.</summary>
        public static string GetParentOfAppDirectory()
        {
            // For a bin folder X\bin this returns X. Directory.GetParent on a path ending in a
            // separator returns the folder itself, so AppBinDirectory must not end in one.
            return Directory.GetParent(Program.AppBinDirectory).FullName;
        }

        /// <summary>
        /// Finds a site by numeric id and throws, naming the parameter, instead of returning null.
        /// </summary>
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
        /// folder and pool it runs from and its first binding that names a host or an address.
        /// </summary>
        public static ConfigIis GetWebsiteById(long pWebSiteId, string pAppName)
        {
            using (var lManager = new ServerManager())
            {
                Site lSite = FindSite(lManager, pWebSiteId);
                // An empty or unknown application name falls back to the site's root application.
                Microsoft.Web.Administration.Application lApplication = (string.IsNullOrEmpty(pAppName) ? null : lSite.Applications["/" + pAppName]) ?? lSite.Applications["/"];
                // A URL needs a host name or an address, which a binding for all unassigned addresses lacks.
                Binding lBinding = lSite.Bindings.FirstOrDefault(b => b.Host.Length > 0 || b.Address != cAllUnassigned) ?? lSite.Bindings.First();
                // A root application reads back as a custom website with an empty AppName, the
                // same shape BttnNext_Click builds for a new site.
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

        /// <summary>
        /// The id of the site with that name, or 0 when there is none.
        /// </summary>
        public static long GetWebSiteIdByName(string pWebSiteName)
        {
            using (var lManager = new ServerManager())
            {
                // A null name is looked up as empty, which finds no site, so the result is 0.
                Site lSite = lManager.Sites[pWebSiteName ?? string.Empty];
                return lSite == null ? 0 : lSite.Id;
            }
        }

        /// <summary>The id of the website that serves the folder, from its root or one of its applications; 0 for none.</summary>
        public static long GetWebSiteIdByPhysicalPath(string pPhysicalPath)
        {
            using (var lManager = new ServerManager())
            {
                // Any virtual directory of any application counts, compared by
                // OleService.SamePath; with several matches the first site in IIS order wins.
                Site lSite = lManager.Sites.FirstOrDefault(s => s.Applications.Any(a => a.VirtualDirectories.Any(v => OleService.SamePath(v.PhysicalPath, pPhysicalPath))));
                return lSite == null ? 0 : lSite.Id;
            }
        }

        /// <summary>Points the website's root at the folder.</summary>
        public static void IisUpdateWebSite(string pWebSiteName, string pPhysicalPath)
        {
            using (var lManager = new ServerManager())
            {
                // The site must exist; only the root directory of the root application changes.
                lManager.Sites[pWebSiteName].Applications["/"].VirtualDirectories.First(v => v.Path == "/").PhysicalPath = pPhysicalPath;
                lManager.CommitChanges();
            }
        }

        /// <summary>Points the website's applications that run in the pool at the folder.</summary>
        public static void IisUpdateApp(string pWebSiteName, string pAppPool, string pPhysicalPath)
        {
            using (var lManager = new ServerManager())
            {
                // The root application is skipped, so a site run as a whole is left to
                // IisUpdateWebSite; every other application in the pool gets the same folder.
                foreach (Microsoft.Web.Administration.Application lApplication in lManager.Sites[pWebSiteName].Applications.Where(a => a.Path != "/" && a.ApplicationPoolName == pAppPool))
                {
                    lApplication.VirtualDirectories.First(v => v.Path == "/").PhysicalPath = pPhysicalPath;
                }

                // Commits even when no application matched, which then changes nothing.
                lManager.CommitChanges();
            }
        }

        /// <summary>The identity type of the pool, or null when there is no such pool.</summary>
        public static string GetAppPoolIdentityType(string pAppPool)
        {
            using (var lManager = new ServerManager())
            {
                // The enum name, e.g. "ApplicationPoolIdentity" or "NetworkService"; an unknown or
                // null pool name gives null.
                return lManager.ApplicationPools[pAppPool ?? string.Empty]?.ProcessModel.IdentityType.ToString();
            }
        }

        /// <summary>
        /// Sets the kind of account the pool runs as; the pool must exist.
        /// </summary>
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
            // Reading the file first makes AppPool reflect the stored pool; without a file the
            // setup's own pool is recycled.
            string lPool = StoredSetup.ReadXmlFile() ? AppPool : cAppPoolName;
            // Every failure, a missing pool included, is logged and swallowed, so the setup goes
            // on.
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
                // Windows resolves the name first; only when it cannot does the computed SID below
                // apply.
                return (SecurityIdentifier)new NTAccount(pAccount).Translate(typeof(SecurityIdentifier));
            }
            catch (IdentityNotMappedException) when (pAccount.StartsWith(cAppPoolPrefix, StringComparison.OrdinalIgnoreCase))
            {
                byte[] lHash;
                using (SHA1 lSha1 = SHA1.Create())
                {
                    // The hash input is the pool name without the prefix, upper-cased, as UTF-16
                    // little-endian bytes.
                    lHash = lSha1.ComputeHash(Encoding.Unicode.GetBytes(pAccount.Substring(cAppPoolPrefix.Length).ToUpperInvariant()));
                }

                // The 20-byte hash is cut into five 32-bit values at offsets 0, 4, 8, 12 and 16,
                // read in the machine's byte order, which become the five sub-authorities after
                // S-1-5-82.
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
                // Modify rights, inherited by subfolders and files; AddAccessRule merges with the
                // folder's existing rules instead of replacing them.
                lSecurity.AddAccessRule(new FileSystemAccessRule(AccountSid(pAccount), FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                // The ACL is only written here; before this call the new rule exists in memory
                // alone.
                Directory.SetAccessControl(pPath, lSecurity);
            }
            catch (Exception lException) when (lException is PlatformNotSupportedException || lException is UnauthorizedAccessException || lException is IdentityNotMappedException || lException is InvalidOperationException)
            {
                // Only the exception types listed above end up as a warning here; any other
                // reaches the caller. pAppPool appears only in this log text.
                EventLogger.WriteException(lException, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1}, {2}, {3}) {4}",
                    Setup.GetCouldNotSetPermissionsForApppoolUser(), pAccount, pAppPool, pPath, Setup.GetPleaseUseInstallStepsToSetPermissionsManually()), EventLogEntryType.Warning);
            }
        }

        /// <summary>Lets the account start SpaceObServer through DCOM.</summary>
        public static void GrantComPermissions(string pAccount)
        {
            // For an account that is not a pool's and cannot be resolved, AccountSid throws and
            // the exception reaches the caller.
            COMHelper.GrantComPermissionsForSoS(AccountSid(pAccount).Value);
        }
    }
}
