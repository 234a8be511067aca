/*
 * Runs post-install steps for the web application. These steps empty the assembly lists in
 * web.config, and copy the configured admin login and the users from the user XML store into
 * Firebird roles after resolving each account in the domain or on the local machine. They also
 * repoint IIS paths and check the app pool identity. Most methods load the stored setup with
 * StoredSetup.ReadXmlFile, work on StoredSetup.Cached, and call SaveXml only when they change it.
 * UpdateIisWebsite and EnsureAppPoolIdentity look the site up by the stored WebSiteId, which
 * EnsureWebsiteId fills in when it is zero.
 */
using Cysaren.WebAccess.Mvc.CustomSetup;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

internal static class SetupTasks
{
    /// <summary>
    /// deletes the assembly section and the assembly bindings in web.config.
    /// This will force ASP MVC to update the cache DLL`s after next start
    /// </summary>
    internal static void RemoveAssemblyBindings()
    {
        // Without a web.config there is nothing to clear, so the method returns without creating
        // one.
        if (!File.Exists(Program.WebConfigFullPath))
            return;

        XmlDocument xmldoc = new XmlDocument();
        xmldoc.Load(Program.WebConfigFullPath);
        // RemoveAll strips the children and attributes of the assemblies element but keeps the
        // element itself in the file.
        XmlNode assemblyNode = xmldoc.SelectSingleNode("//configuration/system.web/compilation/assemblies");
        if (assemblyNode != null)
            assemblyNode.RemoveAll();

        XmlNode runtimeNode = xmldoc.SelectSingleNode("//configuration/runtime");
        if (runtimeNode != null)
        {
            foreach (XmlNode node in runtimeNode.ChildNodes)
            {
                // Only the first assemblyBinding child is emptied; the break leaves any later ones
                // untouched.
                if (node.Name == "assemblyBinding")
                {
                    node.RemoveAll();
                    break;
                }
            }
        }

        xmldoc.Save(Program.WebConfigFullPath);
    }

    internal static async Task SyncAdLoginAsync()
    {
        // The setup file is read only when nothing is cached yet, so an already loaded setup is
        // reused as is.
        if (StoredSetup.Cached == null)
            StoredSetup.ReadXmlFile();

        if (StoredSetup.Cached.AdminBackend == null || StoredSetup.Cached.AdminBackend.Name == null)
            return;

        string login = StoredSetup.Cached.AdminBackend.Name;
        // If the login yields no domain or no account name, no lookup runs and nothing is written
        // to the database.
        string domain = AdHandler.GetDomainFromLogin(login);
        string sam = AdHandler.GetSamAccountNameFromLogin(login);
        AdAccount adAccount = null;

        // Lookups run from narrowest to broadest fallback: domain user, domain group, local user,
        // then local group; the first match wins.
        if (sam != null && domain != null)
        {
            adAccount = await AdHandler.FindUserInAd(sam, IdentityType.SamAccountName, domain, false).ConfigureAwait(false);
            if (adAccount == null)
            {
                adAccount = await AdHandler.FindGroupInAd(sam, IdentityType.SamAccountName, domain);
            }
            if (adAccount == null)
            {
                adAccount = await AdHandler.FindUserOnLocalMachine(sam, IdentityType.SamAccountName, false).ConfigureAwait(false);
            }
            if (adAccount == null)
            {
                adAccount = await AdHandler.FindGroupOnLocalComputer(sam, IdentityType.SamAccountName);
            }
        }

        if (adAccount != null)
        {
            IFirebirdWrapper fb = new FirebirdWrapper();

            // The matched account joins the Administrator role. The account row is upserted before
            // the role association is saved.
            IRole adminRole = fb.GetRoleByName(FirebirdWrapper.BuildInRoles.Administrator);
            adminRole.AdAccounts.Add(adAccount);
            fb.InsertOrUpdateAdAccount(adAccount);
            fb.InsertOrUpdateRoleAdAccountsAssoc(adminRole);
        }
    }

    internal static async Task SyncRoleMembersAsync()
    {
        IFirebirdWrapper fb = new FirebirdWrapper();
        IList<RegisteredUser> users = UserXmlHandler.ImportAllUsers();
        IRole userRole = fb.GetRoleByName(FirebirdWrapper.BuildInRoles.Normal);
        IRole restrictedUserRole = fb.GetRoleByName(FirebirdWrapper.BuildInRoles.Restricted);
        foreach (RegisteredUser user in users)
        {
            // Only user accounts are searched here, first in the user's domain and then on this
            // computer; users found in neither place are skipped.
            AdAccount adAccount = await AdHandler.FindUserInAd(user.SamAccountName, IdentityType.SamAccountName, user.Domain, false).ConfigureAwait(false);
            // we test the local computer only
            if (adAccount == null)
                adAccount = await AdHandler.FindUserOnLocalMachine(user.SamAccountName, IdentityType.SamAccountName, false).ConfigureAwait(false);
            if (adAccount != null)
            {
                fb.InsertOrUpdateAdAccount(adAccount);
                // The last login time stored in the user XML is carried over to the account's SID.
                fb.UpdateLastLoginBySids(new List<string>() { adAccount.Sid }, user.Timestamp);
                // Users flagged ShowUserDataOnly go to the Restricted role, and all others go to
                // the Normal role.
                if (user.ShowUserDataOnly)
                    restrictedUserRole.AdAccounts.Add(adAccount);
                else
                    userRole.AdAccounts.Add(adAccount);
            }
        }
        // both 
        fb.InsertOrUpdateRoleAdAccountsAssoc(restrictedUserRole);
        // Both role associations are written once after the loop, even when no user was resolved.
        fb.InsertOrUpdateRoleAdAccountsAssoc(userRole);
    }

    internal static void UpdateIisWebsite()
    {
        if (!StoredSetup.ReadXmlFile())
            return;

        ConfigIis cfg = ConfigWebSite.GetWebsiteById(StoredSetup.Cached.ConfigIIS.WebSiteId, StoredSetup.Cached.ConfigIIS.AppName);
        cfg.AppName = StoredSetup.Cached.ConfigIIS.AppName;
        cfg.CustomWebsite = StoredSetup.Cached.ConfigIIS.CustomWebsite;
        // If the site's install directory already equals the parent of the app directory, no IIS
        // change is made and the XML is not saved.
        if (OleService.SamePath(ConfigWebSite.GetParentOfAppDirectory(), cfg.InstallDir))
            return;
        // A custom website gets its own physical path replaced. Under the default website, only
        // the application is repointed.
        if (cfg.CustomWebsite)
        {
            // other website, replace physical path of website and the vdir
            ConfigWebSite.IisUpdateWebSite(cfg.WebSiteName, ConfigWebSite.GetParentOfAppDirectory());
        }
        else
        {
            // default website, update vdir only
            ConfigWebSite.IisUpdateApp(cfg.WebSiteName, cfg.AppPool, ConfigWebSite.GetParentOfAppDirectory());
        }

        // save setup to xml file
        StoredSetup.SaveXml();
    }

    /// <summary>
    /// if no website id is stored yet, looks it up by site name or physical path and stores it in the xml config file.
    /// returns false if no website was found
    /// </summary>
    internal static bool EnsureWebsiteId()
    {
        if (!StoredSetup.ReadXmlFile())
            return false;

        long id = StoredSetup.Cached.ConfigIIS.WebSiteId;

        // Zero means no id is stored yet; any other value is returned as found without checking
        // IIS.
        if (id != 0)
            return true;
        long tmp = ConfigWebSite.GetWebSiteIdByName(StoredSetup.Cached.ConfigIIS.WebSiteName);

        // The name lookup comes first, and the physical path is the fallback. If both return 0,
        // false is returned and nothing is saved.
        if (tmp == 0)
            tmp = ConfigWebSite.GetWebSiteIdByPhysicalPath(ConfigWebSite.GetParentOfAppDirectory());

        if (tmp == 0)
            return false;

        id = tmp;
        // save the new id
        StoredSetup.Cached.ConfigIIS.WebSiteId = id;
        StoredSetup.SaveXml();
        return true;
    }

    internal static bool EnsureAppPoolIdentity()
    {
        if (!StoredSetup.ReadXmlFile())
            return false;

        ConfigIis cfg = ConfigWebSite.GetWebsiteById(StoredSetup.Cached.ConfigIIS.WebSiteId, StoredSetup.Cached.ConfigIIS.AppName);

        string identType = ConfigWebSite.GetAppPoolIdentityType(cfg.AppPool);
        // If no identity type can be read for the pool, the method returns false.
        if (identType == null)
            return false;
        if (identType != ProcessModelIdentityType.ApplicationPoolIdentity.ToString())
        {
            // Only the pool named cAppPoolName is changed. Any other pool with a non-default
            // identity is left alone and true is returned.
            bool isSetupPool = ConfigWebSite.cAppPoolName == cfg.AppPool;
            if (isSetupPool)
            {
                // Answering No keeps the current identity and returns false.
                if (MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Setup.AppPoolFoundMessage, cfg.AppPool, Enum.GetName(typeof(ProcessModelIdentityType), ProcessModelIdentityType.ApplicationPoolIdentity)), Setup.AppPoolFoundTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return false;

                ConfigWebSite.EnsureAppPoolIdentity(cfg.AppPool, ProcessModelIdentityType.ApplicationPoolIdentity);
            }
        }

        return true;
    }
}
