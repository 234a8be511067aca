/*
 * Base class for the app's controllers. It sets the AJAX timeout and, for each request, a culture
 * taken from a cookie or the browser's language list. It also offers session and cookie accessors
 * that throw expiry exceptions instead of returning null, so callers can show a specific "session
 * expired" message.
 */
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Helpers;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Threading;

namespace Cysaren.WebAccessMvc.Controllers
{
  public class BaseController : Controller
  {
    protected BaseController()
    {
      // Read from the cached configuration each time a controller instance is created, which is
      // once per request.
      ViewBag.AjaxTimeout = WebAccessConfig.Cached.AjaxTimeout;
    }

    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Prevent warning CA1065")]
    protected Service.OleService GetOleServiceFromSession()
    {
      // A missing or differently typed session entry throws OleServiceExpiredException rather than
      // returning null.
      var lOleService = Session[Constants.OleServiceFromSession] as Service.OleService;
      if (lOleService == null)
      {
        throw new OleServiceExpiredException();
      }
      return lOleService;
    }

    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Prevent warning CA1065")]
    protected IAppUser GetCurrentUserFromSession()
    {
      var lCurrentUser = Session["CurrentUser"] as IAppUser;
      if (lCurrentUser == null)
      {
        throw new CurrentUserExpiredException();
      }
      return lCurrentUser;
    }

    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It is not recommendet to throw expeptions in a property. But I need to throw an exception in this codeblock. ")]
    protected AuthCookieData GetCurrentAuthCookie()
    {
      // Returns null when there is no Forms cookie, and otherwise either the data decoded from the
      // ticket or an exception.
      HttpCookie lCookie = Request.Cookies[FormsAuthentication.FormsCookieName];
      if (lCookie != null)
      {
        FormsAuthenticationTicket lTicket = FormsAuthentication.Decrypt(lCookie.Value);
        if (lTicket is not null)
        {
          try
          {
            // The ticket's UserData holds AuthCookieData as JSON; a null result falls through to
            // the final return null.
            var lCurrentAuthCookieData = (new JavaScriptSerializer()).Deserialize<AuthCookieData>(lTicket.UserData);
            if (lCurrentAuthCookieData != null)
            {
              return lCurrentAuthCookieData;
            }
          }
          catch (ArgumentException lEx)
          {
            EventLogger.WriteException(lEx);
            // when the AD-domain  where the user resides, has no possibility for a trust relation, the AuthCookieData class can not be initialized correctly.
            // Instead of throwing a possibly unknown exception we instead throw a CurrentUserExpiredException.
            // This makes it possible to show a specific messages to the user 
            lCookie.Expires = DateTime.Now.AddDays(-1);
            Response.Cookies.Add(lCookie);
            throw new CurrentUserExpiredException();
          }
        }
        else
        {
          lCookie.Expires = DateTime.Now.AddDays(-1);
          Response.Cookies.Add(lCookie);
          throw new CurrentUserExpiredException();
        }
      }
      return null;
    }

    /// <summary>
    /// Culture is taken first from the CurrentCulture cookie, then from the first Accept-Language
    /// entry, then normalized by CultureHelper; it is set before base execution so actions and
    /// views format with it.
    /// </summary>
    protected override IAsyncResult BeginExecuteCore(AsyncCallback pCallback, object pState)
    {
      string lCurrentCultureCode;
      var lCultureCookie = Request.Cookies["CurrentCulture"] as HttpCookie;
      if (lCultureCookie != null)
      {
        lCurrentCultureCode = lCultureCookie.Value;
      }
      else
      {
        lCurrentCultureCode = Request.UserLanguages != null && Request.UserLanguages.Length > 0 ? Request.UserLanguages[0] : null;
      }
      lCurrentCultureCode = CultureHelper.GetImplementedCulture(lCurrentCultureCode);

      Thread.CurrentThread.CurrentCulture = new CultureInfo(lCurrentCultureCode);
      // The UI culture is set equal to the culture, so resource strings and number or date formats
      // use the same language.
      Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
      ViewBag.CurrentCulture = Thread.CurrentThread.CurrentCulture.Name;
      ViewBag.CurrentDateFormat = AppModel.CurrentDateFormat;
      return base.BeginExecuteCore(pCallback, pState);
    }
  }
}
