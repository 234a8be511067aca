/*
 * Prepares the main page, the about page and an admin-link flag for an authorized user, with
 * output caching turned off and read-only session access. Index reads the OLE service and the
 * current user from session. It redirects to the Session controller's CreateNewOleService action
 * when either lookup throws an expiry exception or the user's permissions have changed. Otherwise
 * it fills ViewBag with account, configuration, license and info-type data, and resolves which
 * path and tab to select. About fills ViewBag with version, link and license values. ShowAdminLink
 * returns, as JSON, whether the session user holds the admin-page permission.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Web.Mvc;

    using Cysaren.License;
    using Cysaren.WebAccessMvc.Attributes;
    using Cysaren.WebAccessMvc.Classes;
    using Cysaren.WebAccessMvc.Exceptions;
    using Cysaren.WebAccessMvc.Helpers;
    using Cysaren.WebAccessMvc.Interfaces;
    using Cysaren.WebAccessMvc.Models;
    using Cysaren.WebAccessMvc.Service;

    /// <summary>
    /// Controller for displaying the HomePage View
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    [CustomAuthorize]
    public class HomeController : BaseController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomeController"/> class.
        /// </summary>
        public HomeController()
        {
        }

        /// <summary>
        /// Initialization method for the root page
        /// </summary>
        /// <param name="pPath">List of parts of the current path</param>
        /// <param name="pTab">POC Name wich should be given selected after navigating to the root page</param>
        /// <returns>MVC Action Result</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Because of the defined signature of the Framework, I Cannot use dependency injection here.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity cannot be reduced.")]
        [SuppressMessage("Microsoft.Maintainability", "CA2000:AvoidExcessiveComplexity", Justification = "Complexity cannot be reduced.")]
        public ActionResult Index(string[] pPath = null, string pTab = null)
        {
            DebugLog.Log("Start HomeController.Index");

            ViewBag.Message = "Welcome to ASP.NET MVC!";
            DebugLog.Log("HomeController.Index Web Access Version v: " + AppModel.FullVersionNumber);

            OleService oleService;
            IAppUser user;
            try
            {
                // Both lookups share one try block, so either expiry exception leads to the same
                // redirect. The user is fetched only after the service lookup has succeeded.
                oleService = GetOleServiceFromSession();
                user = GetCurrentUserFromSession();
            }
            catch (Exception e)
            {
                // Only the two expiry exception types become a redirect. Any other exception is
                // rethrown by the bare throw, which keeps its original stack trace.
                if (e is OleServiceExpiredException || e is CurrentUserExpiredException)
                {
                    DebugLog.Log(e.ToString());
                    DebugLog.Log("Redirect to SessionController");
                    return this.RedirectToAction("CreateNewOleService", "Session");
                }

                throw;
            }

            // for switching between fat client and web access
            if (user.PermissionsChanged(new FirebirdWrapper()))
            {
                // A permission change, detected through a new FirebirdWrapper, gets the same
                // redirect as an expired session, so the page is never built with the old
                // permission set.
                DebugLog.Log("Permissions changed. Redirect to Session Controller.");
                return this.RedirectToAction("CreateNewOleService", "Session");
            }

            ViewBag.UserAccount = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", user.NetBiosName, user.SamAccountName);
            ViewBag.AccountInfo = user.AccountInfo;
            ViewBag.IsLocalAccount = user.IsLocalAccount;
            ViewBag.Permissions = user.Permissions;
            ViewBag.UrlToOnlineHelp = AppModel.GetUrlToOnlineHelp(System.Threading.Thread.CurrentThread.CurrentCulture.Name).ToString();
            // Checkboxes are disabled when the cached configuration disables them or the user
            // lacks the ShowTreeViewCheckBoxes flag. For example, a configuration value of false
            // with the flag missing still gives true.
            ViewBag.DisableCheckboxes = WebAccessConfig.Cached.DisableCheckboxes || !user.Permissions.HasFlag(PermissionsEnum.ShowTreeViewCheckBoxes);
            ViewBag.DetailsAsyncPackageSize = WebAccessConfig.Cached.DetailsAsyncPackageSize;
            ViewBag.TableIdsPackageSize = WebAccessConfig.Cached.TableIdsPackageSize;
            ViewBag.VersionNumber = AppModel.FullVersionNumber.ToString();
            ViewBag.DirectorySeparator = AppModel.DirectorySeparator;
            ViewBag.AltDirectorySeparator = AppModel.AltDirectorySeparator;
            ViewBag.LicenseType = AppModel.LicenseInformation.Type;
            ViewBag.IsPerpetual = AppModel.LicenseInformation.Type == LicenseType.Perpetual;
            ViewBag.GlobalOptionsLoaded = AppModel.GlobalOptionsLoaded;

            DebugLog.Log("Start HomeController GetInfoTypes");
            // Each list is loaded through the session's OLE service, one call per info-type
            // category name. All five calls run on every Index request.
            ViewBag.InfoTypesDetails = InfoType.GetInfoTypes(oleService, InfoTypes.Details.Name);
            ViewBag.InfoTypesDuplicates = InfoType.GetInfoTypes(oleService, InfoTypes.Duplicates.Name);
            ViewBag.InfoTypesExtensions = InfoType.GetInfoTypes(oleService, InfoTypes.Extensions.Name);
            ViewBag.InfoTypesTop = InfoType.GetInfoTypes(oleService, InfoTypes.Top.Name);
            ViewBag.InfoTypesUsers = InfoType.GetInfoTypes(oleService, InfoTypes.Users.Name);
            DebugLog.Log("End HomeController GetInfoTypes");

            // Passes the member names of the OverViewPanel enum to the view as a string array.
            ViewBag.OverViewPanelAllowedInfoTypes = Enum.GetNames(typeof(InfoTypes.OverViewPanel));
            if (pPath == null)
            {
                // When the request supplies no path or tab, values stored earlier in session under
                // QueryStringPath and QueryStringTab are used. The as-casts yield null if a value
                // is missing or has another type.
                pPath = Session["QueryStringPath"] as string[];
            }

            if (pTab == null)
            {
                pTab = Session["QueryStringTab"] as string;
            }

            // Both keys are cleared after they are read, so a stored selection is meant for a
            // single Index load. A later request without parameters then ends with a null path and
            // tab.
            Session["QueryStringPath"] = null;
            Session["QueryStringTab"] = null;

            ViewBag.SelectedPath = pPath;
            ViewBag.SelectedTab = pTab;

            DebugLog.Log("End HomeController.Index");
            return View();
        }

        /// <summary>
        /// MVC Action for showing the about page
        /// </summary>
        /// <returns>The Action result</returns>
        [HttpGet]
        public ActionResult About()
        {
            ViewBag.VersionNumber = AppModel.FullVersionNumber.ToString();
            ViewBag.ArticleNumber = 360;
            ViewBag.AppName = "SpaceObServer Web Access";
            ViewBag.CopyRightText = string.Format(CultureInfo.InvariantCulture, Resources.Site.CopyRightText, AppModel.CopyRightYear);
            ViewBag.SupportMail = "mailto:support@softwarehouse.example";
            ViewBag.UrlHomepage = "www.softwarehouse.example";
            ViewBag.UrlHomepageWithShemaHttps = "https://www.softwarehouse.example";
            ViewBag.UrlToProductPage = "https://www.softwarehouse.example/spaceobserver_webaccess";
            ViewBag.UrlToCustomersArea = "https://www.softwarehouse.example" + AppModel.cUrlPathToCustomers;
            ViewBag.ContactFormUrl = AppModel.cContactFormUrl;

            // A trial shows "n.a." as the key, 0 as the client id and the remaining license days.
            // Otherwise the key and customer ID are set only when license information exists,
            // which leaves those ViewBag entries unset when it is null. In that case the demo flag
            // is false with zero days left.
            if (AppModel.IsTrial())
            {
                ViewBag.LicenseKey = "n.a.";
                ViewBag.ClientId = 0;
                ViewBag.IsDemo = true;
                ViewBag.DemoDaysLeft = AppModel.LicenseDaysAvailable;
            }
            else
            {
                if (AppModel.LicenseInformation != null)
                {
                    ViewBag.LicenseKey = AppModel.LicenseInformation.LicenseKey.Formatted;
                    ViewBag.ClientId = AppModel.LicenseInformation.CustomerID;
                }

                ViewBag.IsDemo = false;
                ViewBag.DemoDaysLeft = 0;
            }

            return View();
        }

        /// <summary>
        /// MVC Action for showing the administration link
        /// </summary>
        /// <returns>The Action result</returns>
        [HttpGet]
        public ActionResult ShowAdminLink()
        {
            // No exception is caught here, unlike in Index, so a failing session lookup is not
            // turned into a redirect. The result is a bare JSON boolean, and AllowGet is required
            // because MVC's Json refuses GET requests by default.
            var user = GetCurrentUserFromSession();
            return Json(user.Permissions.HasFlag(PermissionsEnum.HasAccessToAdminPage), JsonRequestBehavior.AllowGet);
        }
    }
}
