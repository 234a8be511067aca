/*
 * Builds the per-session back-end service after a login and stores it, with the resolved user, in
 * the session. The main action runs its steps in order: it disposes any previous service, checks
 * that the database exists, reads the auth cookie, and looks the user up in the domain or, failing
 * that, on the local machine. It then records the account, checks the license limit, resolves
 * roles and creates the user's folders before building the OleService. Most failures end in a
 * redirect to the error page with a message, and a missing cookie redirects to the login page. The
 * shorter overloads forward to the main action with null redirect targets, and SessionClear is the
 * shared teardown it calls first.
 */
#pragma warning disable CA1303
#pragma warning disable CA1505

namespace Cysaren.WebAccessMvc.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.Globalization;
    using System.Net;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Mvc;
    using Cysaren.Diagnostics.Logging;
    using Cysaren.WebAccessMvc.Attributes;
    using Cysaren.WebAccessMvc.Classes;
    using Cysaren.WebAccessMvc.Exceptions;
    using Cysaren.WebAccessMvc.Interfaces;
    using Cysaren.WebAccessMvc.Models;
    using Cysaren.WebAccessMvc.Service;

    [CustomAuthorize]
    public class SessionController : BaseController
    {
        /// <summary>
        /// Each early exit returns a redirect. The OleService is put into the session only when
        /// every check has passed, and on that path the return goes to the requested controller and
        /// action or to Home/Index.
        /// </summary>
        [HttpGet]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Because of the given rules by the MVC Framework we cannot use Dependency Injection here.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Because of the given rules by the MVC Framework we cannot use Dependency Injection here.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "OleServiceFromSession instance has to exist during an entire session. The instance may be disposed when the session runs out.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA2000:AvoidExcessiveComplexity", Justification = "Complexity cannot be reduced.")]
        public async Task<ActionResult> CreateNewOleService(string pRedirectController, string pRedirectAction)
        {
            DebugLog.Log("Start Controllers.CreateOleSession");

            // Clearing first disposes the OleService left by an earlier call, so calling this
            // action again does not leave the old instance alive in the session beside the new
            // one.
            this.SessionClear();
            OleService lOleService = null;
            IAdUser lAdUser = null;

            DebugLog.Log("Start new OleServiceFromSession");

            // The database check comes before the cookie and directory lookups, so a missing role
            // database is reported even to a user who is not logged in.
            if (!FirebirdWrapper.DatabaseExists)
            {
                return RedirectToAction("Index", "Error", new { pMessage = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", Resources.Site.MissingTheTheRoleConfiguration, Resources.Site.Blank, Resources.Site.PleaseRepairOrReinstallTheApplication), ShowLogonLink = true });
            }

            // The cookie supplies the SamAccountName and Domain used by both lookups below.
            AuthCookieData lAuthCookieData = this.GetCurrentAuthCookie();
            if (lAuthCookieData == null)
            {
                DebugLog.Log("Missing Auth cookie -> redirect to login page.");
                return this.RedirectToAction("Login", "Auth");
            }

            // Logging
            DebugLog.Log(string.Format(CultureInfo.InvariantCulture, "Environment.UserName: {0}", Environment.UserName));
            DebugLog.Log(string.Format(CultureInfo.InvariantCulture, "WindowsIdentity.GetCurrent().Name: {0}", WindowsIdentity.GetCurrent().Name));
            DebugLog.Log(string.Format(CultureInfo.InvariantCulture, "Thread.CurrentPrincipal.Identity.Name: {0}", Thread.CurrentPrincipal.Identity.Name));
            DebugLog.Log(string.Format(CultureInfo.InvariantCulture, "HttpContext.User.Identity.Name: {0}", this.HttpContext.User == null || this.HttpContext.User.Identity == null ? string.Empty : this.HttpContext.User.Identity.Name));
            DebugLog.Log(string.Format(CultureInfo.InvariantCulture, "Request.LogonUserIdentity.Name: {0}", this.Request.ServerVariables["LOGON_USER"]));

            DebugLog.Log("SessionController Register User");

            // Für den Fall, dass wir in einer Domäne sind, versuchen wir die 'echten' Daten zu bekommen. Die WindowIdentity ist u.U. ein Proxy.
            if (AdHandler.ComputerIsInDomain)
            {
                // Only PrincipalServerDownException is caught here; it leaves lAdUser null so the
                // local-machine lookup below runs. Any other exception propagates out of the
                // action.
                try
                {
                    DebugLog.Log("Start AuthController Find User In AD");
                    lAdUser = await AdHandler.FindUserInAd(lAuthCookieData.SamAccountName, IdentityType.SamAccountName, lAuthCookieData.Domain, true).ConfigureAwait(false);
                    DebugLog.Log("End AuthController Find User In AD");
                }
                catch (PrincipalServerDownException)
                {
                    // can't access directory; fall back to local user check.
                    lAdUser = null;
                }
            }

            // Fallback, wenn der Computer nicht in der Domäne oder die Domäne nicht erreichbar ist: Versuche die Daten von der Maschine zu holen.
            if (!AdHandler.ComputerIsInDomain || lAdUser == null)
            {
                // The local lookup is given only the SamAccountName, because the cookie's domain
                // has no meaning on the local machine.
                lAdUser = await AdHandler.FindUserOnLocalMachine(lAuthCookieData.SamAccountName, IdentityType.SamAccountName, true).ConfigureAwait(false);
            }

            // user not found in domain or local machine...
            if (lAdUser == null)
            {
                return RedirectToAction("Index", "Error", new { pMessage = Resources.Site.LoginFailed + ".", ShowLogonLink = true });
            }

            // The group listing is built only when debug logging is on, so its string formatting
            // costs nothing otherwise.
            if (AppModel.DebugLogEnabled)
            {
                var lBuilder = new StringBuilder();
                lBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, Resources.Site.UserIsmemberOfTheFollowingGroups, lAdUser.Domain, lAdUser.SamAccountName));
                foreach (var grp in lAdUser.Groups)
                {
                    lBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, Resources.Site.DomainSamAccountNameAndSid, grp.Domain, grp.SamAccountName, grp.Sid));
                }

                DebugLog.Log(lBuilder.ToString());
            }

            var lFirebirdWrapper = new FirebirdWrapper();

            // Remember requesting User in the local Firebird-Database.
            lFirebirdWrapper.InsertOrUpdateAdAccount(lAdUser);

            RegisteredUser lRegisteredUser = await lFirebirdWrapper.GetRegisteredUserBySid(lAdUser.Sid).ConfigureAwait(false);

            // The license-limit task is started before the check, but because of the short-circuit
            // "||" it is awaited only for a user who does not already consume a license. A user
            // who already holds a license gets in even when the limit is reached.
            Task<bool> lLicenseLimitReachedTask = new AppUser().LicenseLimitReached();

            if (lRegisteredUser.ConsumesALicense() || !await lLicenseLimitReachedTask.ConfigureAwait(false))
            {
                AppUser lAppUser = new AppUser(lAdUser);

                lAppUser.ResolvePermissions(lFirebirdWrapper);
                // A user with zero resolved roles is refused with 403 Forbidden. Only a user with
                // at least one role gets a last-login time, and that update is keyed by the
                // registered user's SID.
                if (lAppUser.Roles.Count == 0)
                {
                    // no role defined; user is not authorized to use WebAccess
                    return RedirectToAction("Index", "Error", new { pMessage = Resources.Site.NotAuthorizedBecauseNoRole + " " + Resources.Site.PleaseContactAdmin, ShowLogonLink = true, pStatusCode = (int)HttpStatusCode.Forbidden });
                }
                else
                {
                    lFirebirdWrapper.UpdateLastLoginBySids(new List<string> { lRegisteredUser.Sid }, DateTime.Now);
                }

                // Create UserAccount-Directory if it doesn't already exist
                FileService.CreateDirectoryForUserAccount(AppModel.FilePath, lAdUser.SamAccountName);
                // Both the file folder and the image folder are created per SamAccountName under
                // their configured roots.
                FileService.CreateDirectoryForUserAccount(AppModel.ImagePath, lAdUser.SamAccountName);

                // The AppUser is stored with its roles already resolved.
                this.Session["CurrentUser"] = lAppUser;

                try
                {
                    lOleService = new OleService(lAppUser, null);
                }
                catch (DatabaseException)
                {
                    // The message is built from up to three parts joined with
                    // Resources.Site.Blank: the connection error, an optional
                    // Windows-authentication hint, and the pointer to the installation steps.
                    string lMessageOleService = Resources.Site.ErrorConnectingDatabase;

                    // lOleService is still null when the constructor threw, so a plain instance
                    // tells whether the database uses Windows authentication.
                    using (OleService lPlainOleService = new OleService())
                    {
                        // The null check on the connection string runs first, so DbAuthIsWinAuth
                        // is asked only when a connection string is configured.
                        if ((lPlainOleService.DbConnectionString != null) && lPlainOleService.DbAuthIsWinAuth())
                        {
                            lMessageOleService += Resources.Site.Blank + Resources.Site.DatabaseChosenWindowsAuth;
                        }
                    }

                    lMessageOleService += Resources.Site.Blank + Resources.Site.CheckInstallationStepsInOnlineManual;

                    return this.RedirectToAction("Index", "Error", new { pMessage = lMessageOleService, ShowLogonLink = true });
                }

                DebugLog.Log("End Controllers.CreateOleSession");

                DebugLog.Log("Start Save Ole Session in Session");

                // The service stays in the session until the next SessionClear disposes it.
                this.Session[Constants.OleServiceFromSession] = lOleService;

                DebugLog.Log("End Save Ole Session in Session");

                Log.LogDebug("SessionController: Redirect to HomeController");

                // The requested target is used only when both names are given. For example,
                // CreateNewOleService("Reports") passes a null action and therefore lands on
                // Home/Index.
                if (pRedirectController != null && pRedirectAction != null)
                {
                    return this.RedirectToAction(pRedirectAction, pRedirectController);
                }
                else
                {
                    return this.RedirectToAction("Index", "Home");
                }
            }
            else
            {
                // Authentication failed because there were not enough licenses available.
                Response.StatusCode = 403;
                // The 403 set on the response is also handed to the error page as pStatusCode. The
                // license count is inserted into the combined resource text with the current
                // culture.
                return this.RedirectToAction("Index", "Error", new { pMessage = string.Format(CultureInfo.InvariantCulture, string.Format(CultureInfo.CurrentCulture, Resources.Site.LoginRejectedLicensesExhausted + Resources.Site.Blank + Resources.Site.PleaseContactAdmin, new AppUser().LicenseCountPlain)), ShowLogonLink = true, pStatusCode = Response.StatusCode });
            }
        }

        /// <summary>
        /// Forwards with both redirect targets null, so the action ends on Home/Index.
        /// </summary>
        public async Task<ActionResult> CreateNewOleService()
        {
            return await this.CreateNewOleService(null, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Forwards with a null action, which also leads to Home/Index, because the redirect target
        /// needs both names.
        /// </summary>
        public async Task<ActionResult> CreateNewOleService(string pRedirectController)
        {
            return await this.CreateNewOleService(pRedirectController, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Disposes the stored OleService only if the entry really is an OleService, and removes
        /// the key either way. It then drops the VisibleRoots and RootCount entries that belong to
        /// the old service.
        /// </summary>
        public void SessionClear()
        {
            if (this.Session[Constants.OleServiceFromSession] != null)
            {
                if (this.Session[Constants.OleServiceFromSession] is OleService lOleService)
                {
                    lOleService.Dispose();
                }

                this.Session.Remove(Constants.OleServiceFromSession);
            }

            this.Session.Remove(Constants.VisibleRoots);
            this.Session.Remove("RootCount");
        }
    }
}
