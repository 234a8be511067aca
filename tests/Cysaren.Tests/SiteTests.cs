/*
 * Checks the MVC site's login refusal and the redirect of anonymous requests, using a FakeContext
 * instead of a web server. The controller and the authorize attribute are called directly, and the
 * tests inspect the result they produce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Cysaren.WebAccessMvc.Attributes;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Controllers;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using Xunit;

namespace Cysaren.Tests
{
    public class SiteTests
    {

        public SiteTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public async Task LoginIsRefusedWithTheLicenceMessage()
        {
            var lContext = new FakeContext();
            ((FakeRequest)lContext.Request).Method = "POST";
            AuthController lAuth = lContext.Controller(new AuthController());

            // The refused login returns the "Login" view with the licence message under "Error" in
            // ModelState.
            var lResult = (ViewResult)await lAuth.Login("admin", "admin");

            Assert.Equal("Login", lResult.ViewName);
            Assert.Equal(Resources.Site.LicenseNotValid, lAuth.ModelState["Error"].Errors.Single().ErrorMessage);
            // No forms authentication cookie is set on the response.
            Assert.Empty(lContext.Response.Cookies.AllKeys.Where(k => k == System.Web.Security.FormsAuthentication.FormsCookieName));
        }

        [Fact]
        public void AnonymousRequestIsSentToTheLoginPage()
        {
            var lContext = new FakeContext();
            var lHome = new HomeController();
            // The descriptor names HomeController.About as the action being authorized.
            var lAuthorization = new AuthorizationContext(new ControllerContext(lContext, new System.Web.Routing.RouteData(), lHome),
                new ReflectedActionDescriptor(typeof(HomeController).GetMethod("About"), "About", new ReflectedControllerDescriptor(typeof(HomeController))));

            new CustomAuthorize().OnAuthorization(lAuthorization);

            var lRedirect = (RedirectToRouteResult)lAuthorization.Result;
            Assert.Equal("Auth", lRedirect.RouteValues["controller"]);
            Assert.Equal("Login", lRedirect.RouteValues["action"]);
            // The return URL is "/Home/Index", although the descriptor names About.
            Assert.Equal("/Home/Index", lRedirect.RouteValues["returnUrl"]);
        }
    }
}
