/*
 * Serves the admin page and the JSON endpoints behind its tabs: information, licenses, error
 * reports, debug logs and role permissions. Index reads the service object and the current user
 * from the session, then fills the ViewBag with account, license, version and connection data. If
 * either session object has expired, Index redirects to session creation or to login instead.
 * Every other public action except InformationClearCaches first checks the session user's
 * HasAccessToAdminPage flag: most redirect through NoPermissionRedirect, while the two
 * error-report send and delete actions throw InvalidCredentialException. Each database call uses a
 * new FirebirdWrapper, account lookups go through AdHandler, and file work uses the directories
 * AppModel names.
 */
using Cysaren.License;
using Cysaren.WebAccessMvc.Attributes;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.ErrorReporting;
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace Cysaren.WebAccessMvc.Controllers
{
    /// <summary>
    /// The admin controller.
    /// </summary>
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    [CustomAuthorize]
    public class AdminController : BaseController
    {
        /// <summary>
        /// Builds the admin page. It needs a live session service and a session user with the admin
        /// flag, and it throws DatabaseException when the service has no connection string. Most of
        /// the page data comes from AppModel's static license and version state. The license counts
        /// come from new AppUser instances, not from the session user.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not possible to replace any code branches.")]
        public async Task<ActionResult> Index()
        {
            Classes.DebugLog.Log("Start AdminController.Index");

            //only three necessary objects
            OleService lOleService;
            IAppUser lAppUser;

            //get them directly from session
            //if they do not NOT exist(!) => redirect to action SESSION/createnewoleservice
            //move on.
            try
            {
                // The service is read before the user, so if the service has expired the user is
                // never checked and the session redirect wins.
                lOleService = GetOleServiceFromSession();
                lAppUser = GetCurrentUserFromSession();
            }
            catch (Exception ex)
            {
                // Only the two expiry exceptions are turned into redirects. Any other exception
                // from the session reads is rethrown unchanged.
                if (ex is OleServiceExpiredException)
                {
                    Classes.DebugLog.Log("OleServiceFromSession Session does not exist. Redirect to SessionController. And refer back to Admin/Index");
                    // The route values tell the session controller which controller and action to
                    // return to once it has created a new service object.
                    return RedirectToAction("CreateNewOleService", "Session", new { pRedirectController = "Admin", pRedirectAction = "Index" });
                }

                if (ex is CurrentUserExpiredException)
                {
                    // An expired user cannot be restored here, so the user is sent to the login
                    // page instead.
                    Classes.DebugLog.Log("lCurrentUser does not exist. Redirect to login page. And refer back to Auth/Login");
                    return RedirectToAction("Login", "Auth");
                }

                throw;
            }


            Classes.DebugLog.Log("Start AdminController.Index IsAdmin");

            //user must be admin
            if (!lAppUser.Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            Classes.DebugLog.Log("End AdminController.Index IsAdmin");

            ViewBag.UserAccount = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", lAppUser.NetBiosName, lAppUser.SamAccountName);
            ViewBag.AccountInfo = lAppUser.AccountInfo;
            ViewBag.Permissions = lAppUser.Permissions;
            ViewBag.UrlToOnlineHelp = AppModel.GetUrlToOnlineHelp(Thread.CurrentThread.CurrentCulture.Name).ToString();
            // These are new AppUser instances used only to read the license counts, separate from
            // the session user read above.
            ViewBag.LicenseCount = new AppUser().LicenseCountPlain;
            ViewBag.LicenseCountWithBuffer = new AppUser().LicenseCountWithBuffer;

            string lConnectionString = lOleService.DbConnectionString;
            // Only null stops the page here. An empty connection string passes through to the
            // view.
            if (lConnectionString == null)
            {
                throw new DatabaseException("The connectionstring is 'null'. You can change the database connection, using [INSTALLDIR]/bin/SpaceObServer.exe /CONNECTIONSTRING");
            }

            // propagate to UI here
            ViewBag.DbConnection = lConnectionString;

            ViewBag.IsTrial = AppModel.IsTrial();
            ViewBag.VersionNumber = AppModel.FullVersionNumber.ToString();
            // The expiry date is today plus the remaining license days, shown as a short date in
            // the current thread culture.
            ViewBag.ExpiryDate = DateTime.Now.AddDays(AppModel.LicenseDaysAvailable).ToShortDateString();
            if (ViewBag.IsTrial)
            {
                // In trial mode the days are appended to the version. For example, with 5 days
                // left the result is the version followed by " (Demo - 5 " plus the DaysLeft text
                // and ")".
                ViewBag.VersionNumber += " (Demo - " + AppModel.LicenseDaysAvailable + " " + Resources.Site.DaysLeft + ")";
            }


            //license infos
            ViewBag.LicenseType = AppModel.LicenseInformation.Type;
            // Only the Subscription type gets the subscription label. Perpetual and every other
            // type show the maintenance label.
            ViewBag.LicenseValidUntilLabel = (AppModel.LicenseInformation.Type == LicenseType.Subscription) ? Resources.Site.SubscriptionValidUntil : Resources.Site.MaintenanceValidUntil;
            ViewBag.IsPerpetual = AppModel.LicenseInformation.Type == LicenseType.Perpetual;
            ViewBag.SosVersionNumber = lOleService.GetSosVersion.ToString();

            // propagate to UI here
            ViewBag.PathToKnowledgeBase = AppModel.GetUrlToKnowledgeBase(Thread.CurrentThread.CurrentCulture.Name).ToString();

            ViewBag.AppName = "SpaceObServer Web Access";
            ViewBag.LinkToApp = true;
            // The used-license count comes from an async query. The result is stored in the
            // ViewBag before the view is rendered.
            ViewBag.ConsumedLicenses = await AppUser.CountUsedLicenses().ConfigureAwait(false);
            ViewBag.DebugLogEnabled = AppModel.DebugLogEnabled;
            ViewBag.UsersTempPathToAppFormatted = AppModel.UsersTempPathToAppFormatted;
            // The limit flag is computed by another new AppUser, not by the session user.
            ViewBag.LimitReached = await new AppUser().LicenseLimitReached().ConfigureAwait(false);

            ViewBag.SupportEMail = "support@product.example";
            ViewBag.ContactFormUrl = AppModel.cContactFormUrl;

            // The default permission set is passed to the view, which presumably offers it as a
            // starting point when editing roles.
            ViewBag.DefaultPermissions = Permission.GetDefaultPermissions();

            Classes.DebugLog.Log("End AdminController.Index");
            return View();
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return null;
        }

        /// <summary>
        /// Reads or creates the config XML first, so that WebAccessConfig.Cached is loaded before
        /// the sender address is read. The address is returned as adminMailAddress, and GET
        /// requests are allowed.
        /// </summary>
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Cannot move an Action to an property by Framework design.")]
        public ActionResult GetAdminMailAddress()
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            WebAccessConfig.ReadOrCreateDefaultXml();

            return Json(new { adminMailAddress = WebAccessConfig.Cached.ErrorReportSenderEmailAddress }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sends the user to the error page with the permission text plus a period and status 403.
        /// It also passes whether the request is an AJAX request, so the error page can answer in
        /// the matching form.
        /// </summary>
        private RedirectToRouteResult NoPermissionRedirect()
        {
            return RedirectToAction("Index", "Error",
                new
                {
                    pMessage = Resources.Site.AdminPagePermissionDenied + ".",
                    pStatusCode = (int)HttpStatusCode.Forbidden,
                    pIsAjaxRequest = Request.IsAjaxRequest()
                });
        }


        #region INFORMATION TAB

        /// <summary>
        /// Resets the shared default ADGroupCache instance and answers with an empty JSON string.
        /// </summary>
        [HttpPost]
        public ActionResult InformationClearCaches()
        {
            //clear cache
            ADGroupCache.DefaultInstance.Reset();

            return Json(string.Empty);
        }

        #endregion

        #region LICENSES TAB

        /// <summary>
        /// Reads registered users from firebird db and serializes it to the frontend.
        /// </summary>
        /// <returns>ActionResult.</returns>
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Actions in the MVC are written execlusively in methods.")]
        public async Task<ActionResult> LicensesGetAccountList()
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Returns the used-license rows from the database as JSON for the licenses tab.
            var lFirebirdWrapper = new FirebirdWrapper();
            var lResult = await lFirebirdWrapper.UsedLicenses().ConfigureAwait(false);
            return Json(lResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes a registered account only in two cases: the account can no longer be found by
        /// its SID, or its stored registration timestamp is at least 30 days old. In every other
        /// case it throws CouldNotDeleteAdAccountException instead of deleting.
        /// </summary>
        [HttpPost]
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "By the MVC a param in an action must be serializable.")]
        public async Task<ActionResult> DeleteAdAccount(AdAccount pAdAccount)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            bool lTtlRanOut = false;

            //also check here for TTL => 30 days
            AdUser lAdUser = await AdHandler.FindUserInAd(pAdAccount.Sid, IdentityType.Sid, pAdAccount.Domain).ConfigureAwait(false);
            // The domain lookup is tried first. When it finds nothing, the same SID is looked up
            // among local machine accounts.
            if (lAdUser == null)
            {
                lAdUser = await AdHandler.FindUserOnLocalMachine(pAdAccount.Sid, IdentityType.Sid).ConfigureAwait(false);
            }

            if (lAdUser != null)
            {
                FirebirdWrapper lFirebirdWrapper = new FirebirdWrapper();
                RegisteredUser lRegisteredUser = await lFirebirdWrapper.GetRegisteredUserBySid(pAdAccount.Sid).ConfigureAwait(false);

                // An account found but registered 31 days ago gives a timestamp plus 30 days that
                // lies one day in the past, so the TTL has run out. When no registered record
                // exists, the flag stays false and the delete is refused.
                lTtlRanOut = (lRegisteredUser != null) && (lRegisteredUser.Timestamp.AddDays(30) <= DateTime.Now);

            }

            if ((lAdUser == null) || (lTtlRanOut))
            {
                // Reached when the account is missing from both lookups, even if no registered
                // record exists, or when the TTL has run out.
                new FirebirdWrapper().DeleteAdAccountBySid(pAdAccount.Sid);
            }
            else
            {
                throw new CouldNotDeleteAdAccountException("The AdAccount exists in the AD or the ttl has not run out.");
            }

            return Json(string.Empty);
        }

        #endregion

        #region ERROR REPORTING

        [HttpGet]
        public ActionResult CountAllErrorReports()
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Counts only .xml files directly in the report directory. Subfolders and other file
            // types are not counted.
            int lCount = Directory.GetFiles(AppModel.cPathToErrorReportDir, "*.xml", SearchOption.TopDirectoryOnly).Length;

            return Json(lCount, JsonRequestBehavior.AllowGet);
        }


        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Actions in the MVC are written execlusively in methods.")]
        public ActionResult GetAllErrorReports()
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            var result = new List<ErrorReportWrapper>();

            // Each saved report is flattened into a wrapper holding its full text, its raw time
            // and a display string.
            foreach (ExceptionDetail lReport in ErrorReport.SavedErrorReports)
            {
                ErrorReportWrapper lDetailedInfo = new ErrorReportWrapper();
                lDetailedInfo.Details = lReport.ExceptionInfo.ToString();
                lDetailedInfo.PlainDate = lReport.ExceptionInfo.ExceptionTime;
                // The display format is day-month-year with a 24-hour clock. The raw DateTime is
                // kept as well, because this string would sort by day, not chronologically.
                lDetailedInfo.Date = lDetailedInfo.PlainDate.ToString("dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture);

                result.Add(lDetailedInfo);
            }

            // Sorts on the raw time so that the newest report comes first.
            result = result.OrderByDescending(o => o.PlainDate).ToList();

            JsonResult lJsonResult = Json(result, JsonRequestBehavior.AllowGet);
            // Raises the serializer's length limit to int.MaxValue, so a long list of full report
            // texts can still be serialized.
            lJsonResult.MaxJsonLength = int.MaxValue;

            return lJsonResult;
        }

        /// <summary>
        /// Saves the sender address, stamps the application version on the core object, and mails
        /// all saved reports. The JSON result is true or false, depending on whether sending
        /// succeeded.
        /// </summary>
        public ActionResult SendErrorReports(string pSender)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                throw new InvalidCredentialException();
            }

            SaveMailAddress(pSender);

            CysarenUtilsCore.CoreObject.Version = AppModel.FullVersionNumber;

            // The current protocol setting is kept so it can be put back after the mail is sent
            // with TLS 1.2 forced.
            SecurityProtocolType lSecurityProtocolType = ServicePointManager.SecurityProtocol;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The reports go to the fixed destination address held by ErrorReport, with pSender as
            // the sender.
            bool success = ErrorReportSending.SendReportMail(ErrorReport.SavedErrorReports, ErrorReport.EmailAddressDestination, pSender);
            JsonResult lJsonResult = Json(success, JsonRequestBehavior.AllowGet);
            lJsonResult.MaxJsonLength = int.MaxValue;

            // Puts back the process-wide protocol setting that was saved before sending.
            ServicePointManager.SecurityProtocol = lSecurityProtocolType;

            return lJsonResult;
        }



        /// <summary>
        /// Saves the mail address.
        /// </summary>
        /// <param name="pSender">The sender.</param>
        private static void SaveMailAddress(string pSender)
        {
            // Writes the config only when the address is non-empty and differs from the cached
            // one. A null or empty value keeps the stored address, and an unchanged value avoids
            // rewriting the XML.
            if ((WebAccessConfig.Cached.ErrorReportSenderEmailAddress != pSender) && !string.IsNullOrEmpty(pSender))
            {
                WebAccessConfig.Cached.ErrorReportSenderEmailAddress = pSender;
                WebAccessConfig.UpdateOrCreateXml();
            }

            return;
        }

        /// <summary>
        /// Deletes every file in the error report directory, of any extension, and returns no
        /// content.
        /// </summary>
        public void DeleteAllErrorReports()
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                throw new InvalidCredentialException();
            }

            DirectoryInfo lDir = new DirectoryInfo(AppModel.cPathToErrorReportDir);
            foreach (FileInfo file in lDir.GetFiles()) { file.Delete(); }
        }

        #endregion

        #region DEBUG LOG

        [HttpPost]
        public ActionResult SetDebugLog(bool pState)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Switches the application-wide flag and the session service's own debug log setting
            // together.
            AppModel.DebugLogEnabled = pState;
            GetOleServiceFromSession().SetDebugLog(pState);

            // Turning the log off zips all log files and returns the zip result as JSON. Turning
            // it on returns empty content.
            if (!pState) // <==> on deactivation of debug log, the log gets packed to zip!
            {
                var result = Classes.DebugLog.ZipAllLogFiles();
                return Json(result);
            }

            return Content(string.Empty);
        }

        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Cannot move an Action to an property by Framework design.")]
        public ActionResult GetAllDebugLogs()
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Lists the zip archives created earlier when the log was switched off.
            return Json(Classes.DebugLog.GetAllZipFiles, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SendDebugLog(string pFilename, string pSender = null)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            bool success = true;
            // With the default null sender, SaveMailAddress leaves the stored address unchanged.
            SaveMailAddress(pSender);

            try
            {
                Classes.DebugLog.SendZip(pFilename, pSender);
            }
            catch (Exception ex)
            {

                // <==> remark: for these exceptions we don't rethrow, cause we want to exit gracefully

                if (ex is FileNotFoundException)
                {
                    // FileNotFoundException, for example, is thrown by this action, once the inner exception cannot find a file.
                    ErrorReportWrapper.SaveErrorReport(ex);
                    // A missing file is logged as an error report and answered with success false,
                    // not passed on as an error.
                    success = false;
                }
                else if (ex is HttpException)
                {
                    // HttpException, for example, is thrown by this action, if SMTP-host is not set in the web.config
                    ErrorReportWrapper.SaveErrorReport(ex);
                    // Handled the same way: logged as a report and answered with success false.
                    // Any other exception type is rethrown.
                    success = false;
                }
                else
                {
                    throw;
                }
            }

            return Json(new { success = success });
        }

        [HttpGet]
        public ActionResult DownloadDebugLog(string pFilename)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Only a bare file name is accepted. For example, "../x.zip" yields "x.zip" from
            // GetFileName, so the values differ and the request is rejected, while "log.zip"
            // passes.
            if (Path.GetFileName(pFilename) != pFilename)
            {
                throw new ArgumentException("Invalid Filename");
            }

            // The file is always looked up inside the compressed debug log directory.
            string lFilePath = Path.Combine(AppModel.DebugLogDirCompressed, pFilename);

            // Sent as a generic binary download, named after the file.
            return File(lFilePath, "application/octet-stream", Path.GetFileName(lFilePath));
        }

        [HttpPost]
        public ActionResult DeleteDebugLog(string pFilename)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Every path that returns reports success true. Missing-file and in-use errors are
            // swallowed, and all other exceptions are rethrown.
            bool success = true;

            try
            {
                Classes.DebugLog.DeleteZipFile(pFilename);
            }
            catch (Exception ex)
            {
                // <==> remark: for these exceptions we don't rethrow, cause we want to exit gracefully
                if (ex is FileNotFoundException)
                {
                    success = true; // better not to show this to the user...
                }
                else if (ex is IOException)
                {
                    // The process cannot access the file because it is being used by another process.
                    success = true;
                }
                else
                {
                    throw;
                }
            }

            return Json(new { success = success });
        }
        #endregion

        #region TAB PERMISSIONS

        [HttpGet]
        public ActionResult TabPermissionsGetAllRoles()
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Returns all roles as JSON for the permissions tab.
            IList<Role> result = new FirebirdWrapper().GetAllRoles;

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets the ad accounts by role identifier.
        /// </summary>
        /// <param name="pRoleId">The role identifier.</param>
        /// <returns>List&lt;AdAccount&gt;.</returns>
        [HttpGet]
        public async Task<ActionResult> TabPermissionsGetAdAccountsByRoleId(int pRoleId)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            var lFirebirdWrapper = new FirebirdWrapper();
            // Returns the accounts linked to the given role, as read from the association data.
            List<AdAccount> result = await lFirebirdWrapper.GetAdAccountsRoleAssoc(pRoleId).ConfigureAwait(false);

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Searches the given accountname in the domain.
        /// </summary>
        /// <param name="pLogin">The login name.</param>
        /// <returns>
        /// Returns a <see cref="List{IAdAccount}" />
        /// </returns>
        [HttpGet]
        public ActionResult FindAccountByLogin(string pLogin)
        {
            Classes.DebugLog.Log("Start AdminController.FindAccountByLogin");

            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // Surrounding whitespace is removed before the search text is passed to
            // AdHandler.Find.
            pLogin = pLogin.Trim();

            List<IAdAccount> result = AdHandler.Find(pLogin);

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a role in a fixed order. First the role is upserted and its id kept, then each of
        /// its accounts is upserted, then the role-to-account links are written. The role is then
        /// read back by that id, and its linked accounts are attached, so the response shows the
        /// stored state.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> TabPermissionsSave(Role pRole)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            int lRoleId = new FirebirdWrapper().InsertOrUpdateRole(pRole);

            foreach (AdAccount role in pRole.AdAccounts)
            {
                new FirebirdWrapper().InsertOrUpdateAdAccount(role);
            }

            // here we save the bunch of adAccounts with roleid
            // roleId added, as we must get in next DB call
            new FirebirdWrapper().InsertOrUpdateRoleAdAccountsAssoc(pRole);

            // read back from database
            Role lRole = new FirebirdWrapper().GetRoleById(lRoleId);

            var lFirebirdWrapper = new FirebirdWrapper();
            // The read-back role gets its accounts from the association query, not from the posted
            // pRole.
            foreach (AdAccount adAccount in await lFirebirdWrapper.GetAdAccountsRoleAssoc(lRoleId).ConfigureAwait(false))
            {
                lRole.AdAccounts.Add(adAccount);
            }

            return Json(lRole);
        }

        /// <summary>
        /// Tabs the permissions clone. Here we use the SAME way as with 'TabPermissionsSave'. It works this way, maybe it is slow,
        /// but works and is consistent.
        /// </summary>
        /// <param name="pRole">The role which shel be cloned.</param>
        /// <returns>ActionResult.</returns>
        /// <exception cref="InvalidArgumentException">pRole is null.</exception>
        [HttpPost]
        public async Task<ActionResult> TabPermissionsClone(Role pRole)
        {
            // Stores a copy of the posted role under a new name, without the built-in admin flag,
            // and links the posted accounts to the copy. Unlike TabPermissionsSave, it does not
            // upsert the accounts themselves. It returns the copy as read back from the database.
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            if (pRole == null)
            {
                throw new InvalidArgumentException($"{nameof(pRole)} is null.");
            }

            // The copy gets Id -1, not the source role's id, before it is passed to
            // InsertOrUpdateRole.
            pRole.Id = -1;
            // The new name is the source name, then the Blank resource text, then the Copy
            // resource text in parentheses. For example, "Editors" becomes "Editors" + Blank + "("
            // + Copy + ")".
            pRole.Name = string.Format(CultureInfo.InvariantCulture, "{0}{1}({2})", pRole.Name, Resources.Site.Blank, Resources.Site.Copy);
            // A copy never keeps the built-in admin mark, even when the admin role itself is
            // cloned.
            pRole.IsBuildInAdminRole = false;

            // roleId added, as we must get in next DB call
            int lRoleId = new FirebirdWrapper().InsertOrUpdateRole(pRole);

            // here we save the bunch of adAccounts with roleid
            new FirebirdWrapper().InsertOrUpdateRoleAdAccountsAssoc(pRole);

            // read back from database
            Role lRole = new FirebirdWrapper().GetRoleById(lRoleId);

            var lFirebirdWrapper = new FirebirdWrapper();
            foreach (AdAccount adAccount in await lFirebirdWrapper.GetAdAccountsRoleAssoc(lRoleId).ConfigureAwait(false))
            {
                lRole.AdAccounts.Add(adAccount);
            }

            return Json(lRole);
        }

        [HttpPost]
        public ActionResult TabPermissionDeleteRole(int pRoleId)
        {
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage))
            {
                return NoPermissionRedirect();
            }

            // The role's account links are deleted before the role itself.
            new FirebirdWrapper().DeleteAllRoleAdAccountAssocByRoleId(pRoleId);
            new FirebirdWrapper().DeleteRoleByRoleId(pRoleId);

            return Json(string.Empty);
        }



        #endregion

        /// <summary>
        /// Outcome codes for registering a user, with fixed numeric values 0 to 2.
        /// </summary>
        public enum RegisterUserResult
        {
            Success = 0,
            NotFoundInAd = 1,
            AlreadyRegistered = 2,
        }
    }
}
