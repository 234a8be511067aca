/*
 * Tests the forms authentication cookie and the WebAccessConfig file. Small HttpContextBase and
 * HttpRequestBase subclasses supply only the request's cookies, which is enough for BaseController
 * to read an auth cookie back. A cookie made inside a new application domain shows what the first
 * request of a freshly started site gets. The config test deletes, edits and breaks the file, and
 * then restores a default file.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Controllers;
using Cysaren.WebAccessMvc.Models;
using Xunit;

namespace Cysaren.Tests
{
    public class WebAccessTests
    {
        public WebAccessTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>
        /// Overrides only Cookies; the other HttpRequestBase members throw NotImplementedException
        /// by default.
        /// </summary>
        class CookieRequest : HttpRequestBase
        {
            readonly HttpCookieCollection mCookies = new HttpCookieCollection();
            public override HttpCookieCollection Cookies => mCookies;
        }

        class CookieContext : HttpContextBase
        {
            readonly CookieRequest mRequest = new CookieRequest();
            public override HttpRequestBase Request => mRequest;
        }

        /// <summary>
        /// Makes BaseController's protected GetCurrentAuthCookie callable from the test.
        /// </summary>
        class CookieReader : BaseController
        {
            public AuthCookieData Read() => GetCurrentAuthCookie();
        }

        [Fact]
        public void AuthCookieCarriesTheAccountToTheNextRequest()
        {
            // The last argument true produces a cookie with an expiry date; more than 300 days
            // ahead allows for a lifetime such as the config default of 525600 minutes, which is
            // 365 days.
            HttpCookie lCookie = AuthModel.CreateAuthCookie("anna", "HOST", true, true);
            Assert.Equal(FormsAuthentication.FormsCookieName, lCookie.Name);
            Assert.True(lCookie.Expires > DateTime.Now.AddDays(300));

            var lContext = new CookieContext();
            lContext.Request.Cookies.Add(lCookie);
            var lReader = new CookieReader();
            lReader.ControllerContext = new ControllerContext(lContext, new RouteData(), lReader);

            AuthCookieData lData = lReader.Read();
            Assert.Equal("anna", lData.SamAccountName);
            Assert.Equal("HOST", lData.Domain);
            Assert.True(lData.IsLocalAccount);
        }

        // Made first in a new application domain, as in a freshly started site: before the forms settings are read,
        // their timeout is zero and the ticket would expire at once.
        [Fact]
        public void TheFirstSessionAuthCookieHasNoExpiryAndAValidTicket()
        {
            // Reuses this domain's setup information, so the new domain loads the same assemblies
            // from the same folder.
            AppDomain lDomain = AppDomain.CreateDomain("site", null, AppDomain.CurrentDomain.SetupInformation);
            // The host's application folder as TestEnvironment set it; TestEnvironment itself must not start again in there,
            // since it would point the process's settings at a new folder.
            foreach (string lName in new[] { ".appVPath", ".appPath" })
                lDomain.SetData(lName, AppDomain.CurrentDomain.GetData(lName));
            try
            {
                // DoCallBack runs the static method inside the new domain; the results come back
                // through SetData and GetData.
                lDomain.DoCallBack(CreateFirstSessionCookie);
                // A DateTime.MinValue Expires makes it a session cookie.
                Assert.Equal(DateTime.MinValue, (DateTime)lDomain.GetData("expires"));
                // A ticket expiry more than a minute ahead shows the timeout was not zero.
                Assert.True((DateTime)lDomain.GetData("ticket") > DateTime.Now.AddMinutes(1));
            }
            finally
            {
                // Unloads the domain even when an assert fails.
                AppDomain.Unload(lDomain);
            }
        }

        static void CreateFirstSessionCookie()
        {
            // The last argument false gives the session cookie.
            HttpCookie lCookie = AuthModel.CreateAuthCookie("anna", "HOST", true, false);
            AppDomain.CurrentDomain.SetData("expires", lCookie.Expires);
            AppDomain.CurrentDomain.SetData("ticket", FormsAuthentication.Decrypt(lCookie.Value).Expiration);
        }

        [Fact]
        public void WebAccessConfigIsCreatedReadAndRewrittenButABrokenFileIsKept()
        {
            string lFile = AppModel.WebAccessConfigFilePath;
            try
            {
                // With no file present, ReadOrCreateDefaultXml writes a full default file.
                File.Delete(lFile);
                WebAccessConfig.ReadOrCreateDefaultXml();
                Assert.Contains("<TableIdsPackageSize>1000</TableIdsPackageSize>", File.ReadAllText(lFile));

                // A file with only AjaxTimeout is read, and the missing settings are written back
                // with their defaults.
                File.WriteAllText(lFile, "<?xml version=\"1.0\"?><WebAccessConfig><AjaxTimeout>5</AjaxTimeout></WebAccessConfig>");
                WebAccessConfig.ReadOrCreateDefaultXml();
                Assert.Equal(5, WebAccessConfig.Cached.AjaxTimeout);
                Assert.Contains("<AuthCookieTimeout>525600</AuthCookieTimeout>", File.ReadAllText(lFile));

                // Malformed XML (no closing tag, and a non-numeric value): the defaults are used,
                // with AjaxTimeout 60000, and the file is left as it was.
                File.WriteAllText(lFile, "<WebAccessConfig><AjaxTimeout>x</AjaxTimeout>");
                WebAccessConfig.ReadOrCreateDefaultXml();
                Assert.Equal(60000, WebAccessConfig.Cached.AjaxTimeout);
                Assert.Equal("<WebAccessConfig><AjaxTimeout>x</AjaxTimeout>", File.ReadAllText(lFile));
            }
            finally
            {
                // Leaves a default file behind, so other tests read normal settings.
                File.Delete(lFile);
                WebAccessConfig.ReadOrCreateDefaultXml();
            }
        }
    }
}
