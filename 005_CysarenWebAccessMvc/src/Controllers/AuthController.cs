/*
 * Runs the login page for Forms and Windows authentication, and handles logout. Login first
 * refreshes the license information and blocks sign-in when a computer license has run out, then
 * checks the registration and signature flags on AppModel. A Forms POST tries the domain first and
 * then falls back to a local machine account, while Windows mode takes the identity IIS has
 * already authenticated. Success writes the auth cookie through SetAuthCookie and redirects.
 * Otherwise SaveQueryString puts the accepted ReturnUrl, pPath and pTab values into the session
 * for a later successful login. Logout signs out, disposes the session's OleService and ends the
 * session.
 */
using Cysaren.Diagnostics.Logging;
using Cysaren.License;
using Cysaren.License.Common;
using Cysaren.License.Validation;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Security;
using Resources;

namespace Cysaren.WebAccessMvc.Controllers
{
  [AllowAnonymous]
  public class AuthController : BaseController
  {
    /// <summary>
    /// SaveQueryString accepts only the return URLs in this list, compared case-insensitively, so
    /// "/admin" passes but "/Admin/Users" does not.
    /// </summary>
    private static readonly List<string> m_ValidReturnUrls = new List<string>() { "/Admin" };
    /// <summary>
    /// Returns the same static list rather than a copy, so anything added through it changes what
    /// every later request accepts.
    /// </summary>
    public static IList<string> ValidReturnUrls => m_ValidReturnUrls;

    /// <summary>
    /// One action serves both the GET display of the login form and its POST submit; pRememberMe is
    /// passed through to the auth cookie.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not possible to decouple the code in this codeblock.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not possible to reduce complexity in this codeblock.")]
    public async Task<ActionResult> Login(string pLogin = "", string pPassword = "", bool pRememberMe = false)
    {
      DebugLog.Log("Start AuthController.Login");
      var lAuthenticated = false;
      var lDomain = string.Empty;
      var lSamAccountName = string.Empty;
      var lIsLocalUser = false;

      try
      {
        // A new license manager is built from the embedded license document on every call and
        // stored on AppModel before the license information is fetched.
        AppModel.LicenseManager = LicenseManagerFactory.CreateLicenseManager(LicenseDocument.FromJson(Resources.Site.LicenseDocument), false);
        if (!await AppModel.GetLicenseInformation())
        {
          EventLogger.Write(string.Format(CultureInfo.InvariantCulture, "Could not retrieve license information"), EventLogEntryType.Error);
          ModelState.AddModelError("Error", Resources.Site.LicenseNotValid);
          return View("Login", "_AuthLayout");
        }

        TimeSpan lLicenseDaysAvailable;
        // Trial licenses count down to their expiration date and others to the end of maintenance;
        // for example, 2.5 days left gives Days = 2, and 12 hours left gives 0.
        if (AppModel.IsTrial())
        {
          var lDemoExpirationDate = AppModel.LicenseInformation.ExpirationDate;
          var lCurrentDate = DateTime.Now;

          lLicenseDaysAvailable = (lDemoExpirationDate - lCurrentDate).Value;
        }
        else
        {
          lLicenseDaysAvailable = AppModel.LicenseInformation.Maintenance.EndDate - DateTime.Now;
        }
        AppModel.LicenseDaysAvailable = lLicenseDaysAvailable.Days;
        // Only the Computer license type is blocked at zero or negative days; other types go on to
        // log in.
        if (AppModel.LicenseDaysAvailable <= 0 && AppModel.LicenseInformation.Type == LicenseType.Computer)
        {
          EventLogger.Write(string.Format(CultureInfo.InvariantCulture, "{0} license has expired", AppModel.LicenseInformation.Type), EventLogEntryType.Error);
          ModelState.AddModelError("Error", AppModel.IsTrial() ? Resources.Site.DemoExpired : Resources.Site.LicenseExpired);
          return View("Login", "_AuthLayout");
        }
      }
      catch (Exception lException)
      {
        // Exceptions from the license block are only logged, and execution continues to the
        // registration and signature checks.
        EventLogger.Write("Login exception " + lException.Message, EventLogEntryType.Error);
        if (lException.InnerException != null)
        {
          EventLogger.Write("Login inner exception " + lException.InnerException.Message, EventLogEntryType.Error);
        }
      }

      if (!AppModel.SoSIsRegistered)
      {
        ModelState.AddModelError("Error", Resources.Site.ErrorSoSNotRegistered + ". " + Resources.Site.PleaseContactAdmin + ".");
        return View("Login", "_AuthLayout");
      }


      if (!AppModel.SignatureCheckOkay)
      {
        ModelState.AddModelError("Error", Resources.Site.ErrorInstallationCorrupted + ". " + Resources.Site.PleaseContactAdmin + ".");
        return View("Login", "_AuthLayout");
      }

      var lAuthenticationMode = AuthModel.CurrentAuthenticationMode;
      DebugLog.Log($"Authentication Mode: {lAuthenticationMode}");

      if (lAuthenticationMode == AuthenticationMode.Forms)
      {
        ViewBag.Username = pLogin;

        // With no login parameter, the user name field is prefilled from the LastLogin cookie.
        if (string.IsNullOrEmpty(ViewBag.Username))
        {
          HttpCookie lCookie = Request.Cookies.Get("LastLogin");
          if (lCookie != null)
          {
            ViewBag.Username = lCookie.Value;
          }
        }

        if (base.Request.HttpMethod == "POST")
        {
          DebugLog.Log("AuthController.Post");
          // The login is stored untrimmed and before validation, so even a failed attempt is
          // remembered for a year.
          var lUserNameCookie = new HttpCookie("LastLogin") { Value = pLogin };
          lUserNameCookie.Expires = DateTime.Now.AddDays(365);
          lUserNameCookie.HttpOnly = true;
          Response.Cookies.Add(lUserNameCookie);
          pLogin = pLogin.Trim();
          pPassword = pPassword.Trim();
          // AdHandler splits the typed login into a domain and an account name, which are passed
          // to the domain and machine validations.
          lDomain = AdHandler.GetDomainFromLogin(pLogin);
          lSamAccountName = AdHandler.GetSamAccountNameFromLogin(pLogin);
          if (AdHandler.ComputerIsInDomain)
          {
            try
            {
              lAuthenticated = AuthModel.ValidateDomainContext(lSamAccountName, pPassword, lDomain);
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
              lAuthenticated = false;
              // Users in the domain are stored in valut and object can not be found, so exception is thrown.
            }
          }

          // This runs both when the machine is not in a domain and when domain validation failed;
          // the computer name then replaces the domain, so the auth cookie records the machine as
          // the user's domain.
          if (!AdHandler.ComputerIsInDomain || !lAuthenticated)
          {
            // If we try to log on with a local account on the local machine, it will fail, because this code assumes that we try to log on with an AD account.
            // Therefor we try to log on with the local account, if we have tried unsuccesful to log on with a AD account.
            // Normal Windows behaviour is to try with the local account first and if it fails try the domain account
            if (AppModel.DebugLogEnabled)
            {
              Log.LogDebug("AuthController validation in Domain failed. Try login with local account.");
            }
            lDomain = AdHandler.ComputerName;
            lAuthenticated = AuthModel.ValidateMachineContext(lSamAccountName, pPassword, lDomain);
            if (lAuthenticated)
            {
              lIsLocalUser = true;
              DebugLog.Log("Authentication with local account successful.");
            }
            else
            {
              // A failed local validation returns at once, so SaveQueryString is not called on
              // this path.
              ModelState.AddModelError("Error", Resources.Site.LoginFailed + "." + CultureInfo.InvariantCulture);
              DebugLog.Log("AuthController Login failed.");
              return View("Login", "_AuthLayout");
            }
          }

          SetAuthCookie(lSamAccountName, lDomain, lIsLocalUser, pRememberMe);
        }
        else if (WebAccessConfig.Cached.ShowCheckboxRememberMe && GetCurrentAuthCookie() != null)
        {
          // A GET request that carries a readable Forms auth cookie counts as authenticated
          // without a password, but only when the remember-me checkbox is configured to show; an
          // unreadable cookie makes GetCurrentAuthCookie throw CurrentUserExpiredException.
          lAuthenticated = true;
        }
      }
      else if (lAuthenticationMode == AuthenticationMode.Windows)
      {
        // The user counts as local when the domain part of the IIS identity equals the computer
        // name.
        WindowsIdentity lLogonUserIdentity = base.Request.LogonUserIdentity;
        lAuthenticated = base.Request.IsAuthenticated;
        if (lAuthenticated)
        {
          lDomain = AdHandler.GetDomainFromLogin(lLogonUserIdentity.Name);
          lSamAccountName = AdHandler.GetSamAccountNameFromLogin(lLogonUserIdentity.Name);
          lIsLocalUser = (AdHandler.ComputerName == lDomain);
          SetAuthCookie(lSamAccountName, lDomain, lIsLocalUser, pRememberMe);
        }
        else
        {
          // An unauthenticated Windows request gets 401 with an empty body instead of the login
          // view.
          base.Response.StatusCode = (int)System.Net.HttpStatusCode.Unauthorized;
          return Content(string.Empty);
        }
      }
      else
      {
        // The error is shown in the login view, because lAuthenticated stays false and execution
        // reaches the final return.
        ModelState.AddModelError("Error", Resources.Site.InvalidAuthenticationMode + " " + Resources.Site.PleaseUseFormsOrWindowsAuth);
      }

      if (lAuthenticated)
      {
        DebugLog.Log("AuthController Redirect");
        // The stored return URL is URL-decoded and cleared before the redirect, so it is used only
        // once.
        if (Session[Constants.ReturnUrl] != null)
        {
          string lActionName = base.Server.UrlDecode(Session[Constants.ReturnUrl] as string);
          Session[Constants.ReturnUrl] = null;
          return Redirect(lActionName);
        }
        else
        {
          return RedirectToAction("Index", "Home");
        }
      }
      // Reached when not authenticated, such as a plain GET with no auth cookie, so the incoming
      // parameters survive until the next login.
      SaveQueryString();
      DebugLog.Log("End AuthController.Login");
      return View("Login", "_AuthLayout");
    }

    /// <summary>
    /// Builds the cookie through AuthModel and adds it to the response; the caller must have
    /// validated the user already.
    /// </summary>
    private void SetAuthCookie(string pSamAccountName, string pDomain, bool pIsLocalUser, bool pRememberMe)
    {
      DebugLog.Log("AuthController Validate OK");
      DebugLog.Log("Start AuthController SetAuthCookie");
      HttpCookie lAuthCookie = AuthModel.CreateAuthCookie(pSamAccountName, pDomain, pIsLocalUser, pRememberMe);
      Response.Cookies.Add(lAuthCookie);
      DebugLog.Log("End AuthController SetAuthCookie");

    }

    /// <summary>
    /// Keeps ReturnUrl only when it is on the whitelist, and stores pPath split on commas, so "a,b"
    /// becomes ["a","b"]; pTab is stored as it is.
    /// </summary>
    private void SaveQueryString()
    {
      if (Request.QueryString.Get("ReturnUrl") is not null)
      {
        var lStringUrl = Request.QueryString.Get("ReturnUrl");
        if (ValidReturnUrls.Contains(lStringUrl, StringComparer.OrdinalIgnoreCase))
        {
          Session[Constants.ReturnUrl] = Request.QueryString.Get("ReturnUrl");
        }
      }
      if (Request.QueryString["pPath"] is not null)
      {
        var lPaths = Request.QueryString.Get("pPath").Split(',');
        Session["QueryStringPath"] = lPaths;
      }
      if (Request.QueryString["pTab"] != null)
      {
        Session["QueryStringTab"] = Request.QueryString["pTab"];
      }
    }



    [HttpGet]
    public ActionResult Logout()
    {
      FormsAuthentication.SignOut();
      // The service is disposed before Session.Clear, because clearing drops the only reference
      // this code holds to it.
      if (Session[Constants.OleServiceFromSession] is OleService lOleService)
      {
        lOleService.Dispose();
      }
      Session.Clear();
      Session.Abandon();
      return View("Logout", "_AuthLayout");
    }

  }
}
