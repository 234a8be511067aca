/*
 * Builds error responses. Index sets the HTTP status, signs the user out if asked, picks the
 * message text from the exception, and then returns either an HTML error page or a small JSON
 * object, depending on pIsAjaxRequest. BaseExecute lets outside code run the controller's
 * protected Execute against a request context. LogJavaScriptError wraps a posted script error in a
 * JavaScriptException and hands it to ErrorReportWrapper.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
  using System;

  using System.Web;
  using System.Web.Mvc;
  using System.Web.Security;

  using Cysaren.WebAccessMvc.Classes;

  [AllowAnonymous]
  public class ErrorController : Controller
  {
    #region Methods

    [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
    public ActionResult Index(bool pIsAjaxRequest = false, string pMessage = null, int pStatusCode = 500, Exception pException = null, string pAdditionalInfo = null, bool pSignOut = false)
    {
      this.Response.StatusCode = pStatusCode;

      string lMessageText = null;
      string lStatusDescription = null;
      if (pSignOut)
      {
        FormsAuthentication.SignOut();
      }


      // Text stored under the exception's "UserMessage" data key wins over the exception's full
      // ToString output, which includes type, message and stack trace. With no exception, the text
      // stays null.
      if (pException != null && pException.Data["UserMessage"] != null)
      {
        lMessageText = pException.Data["UserMessage"].ToString();
      }
      else
      {
        lMessageText = pException != null ? pException.ToString() : null;
      }

      if (pException != null)
      {
        // The short type name, for example InvalidOperationException, becomes both the HTTP status
        // description and ViewBag.ExceptionType.
        lStatusDescription = pException.GetType().Name;
      }

      this.Response.StatusDescription = lStatusDescription;

      if (!pIsAjaxRequest)
      {
        this.ViewBag.ExceptionType = lStatusDescription;
        this.ViewBag.UrlMessage = pMessage;
        this.ViewBag.StatusCode = this.Response.StatusCode;
        this.ViewBag.ExceptionMessage = lMessageText;
        this.ViewBag.AdditionalInfo = pAdditionalInfo;
        this.ViewBag.SignOut = pSignOut;
        
        return this.View("Index", "_BlankPage");
      }

      var lAjaxModel = new
        {
          ex = lMessageText,
          add = pAdditionalInfo
        };

      // AllowGet is needed because this action also answers GET, and MVC refuses a default JSON
      // result to a GET request.
      return this.Json(lAjaxModel, JsonRequestBehavior.AllowGet);
    }

    public void BaseExecute(System.Web.Routing.RequestContext pRequestContext)
    {
      // public access to protected method
      this.Execute(pRequestContext);
    }

    [HttpPost]
    public void LogJavaScriptError(JavaScriptError pJavaScriptError)
    {
      ErrorReportWrapper.SaveErrorReport(
           new JavaScriptException(
             string.Format("Message: {0} in url: {1}, line: {2}", pJavaScriptError.Message, pJavaScriptError.Url, pJavaScriptError.Line)));
    }
    #endregion
  }
}
