/*
 * Replaces MVC's default unauthorized response with one of two redirects, chosen by whether the
 * request's user is authenticated. Anonymous users go to the Auth controller's Login action with
 * the requested URL as returnUrl. Signed-in users who fail the check go to the Error controller's
 * Index action with a localized message.
 */
using System;
using System.Web.Mvc;
using System.Web.Routing;
using Cysaren.WebAccessMvc.Classes;

namespace Cysaren.WebAccessMvc.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomAuthorize : AuthorizeAttribute
    {
        /// <summary>
        /// Called by the base AuthorizeAttribute once its check has rejected the request; setting
        /// Result replaces the action's result.
        /// </summary>
        protected override void HandleUnauthorizedRequest(AuthorizationContext pFilterContext)
        {
            DebugLog.Log("CustomAuthorize.HandleUnauthorizedRequest");
            if (!pFilterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                // User not authenticated therefore redirect to login.
                DebugLog.Log("CustomAuthorize.HandleUnauthorizedRequest UserNotAuthenticated");
                // RawUrl keeps both path and query string, so Login can return the user to the
                // exact page, for example /Reports?id=5.
                pFilterContext.Result = new RedirectToRouteResult(
                    new RouteValueDictionary(new {
                        action = "Login",
                        controller = "Auth",
                        returnUrl = pFilterContext.HttpContext.Request.RawUrl
                    }));
            }
            else
            {
                // User is authenticated but authorization has failed.
                DebugLog.Log("CustomAuthorize.HandleUnauthorizedRequest AuthorizationFailed");
                pFilterContext.Result = new RedirectToRouteResult(new RouteValueDictionary(new {
                    action = "Index",
                    controller = "Error",
                    pMessage = Resources.Site.YouAreNotAuthorized + Resources.Site.Blank + Resources.Site.PleaseLoginWithAuthorizedUser
                }));
            }
        }
    }
}
