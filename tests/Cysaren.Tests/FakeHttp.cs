using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Cysaren.Tests
{
    // The parts of a request that the controllers read, as an ASP.NET host would hand them in.
    public class FakeSession : HttpSessionStateBase
    {
        readonly Dictionary<string, object> mItems = new Dictionary<string, object>();
        public override object this[string pName]
        {
            // A missing name reads as null instead of throwing as the dictionary indexer would, so
            // a check like Session["x"] == null works before anything was stored.
            get { object lValue; return mItems.TryGetValue(pName, out lValue) ? lValue : null; }
            // Assigning to an existing name overwrites it, and a stored null reads back the same
            // as an absent name.
            set { mItems[pName] = value; }
        }
        /// <summary>
        /// Removing a name that was never set does nothing.
        /// </summary>
        public override void Remove(string pName) { mItems.Remove(pName); }
    }

    public class FakeRequest : HttpRequestBase
    {
        readonly HttpCookieCollection mCookies = new HttpCookieCollection();
        readonly NameValueCollection mHeaders = new NameValueCollection();
        /// <summary>
        /// A public field, so a test can set "POST" before calling an action that checks
        /// HttpMethod.
        /// </summary>
        public string Method = "GET";
        public override HttpCookieCollection Cookies => mCookies;
        public override NameValueCollection Headers => mHeaders;
        public override NameValueCollection QueryString { get; } = new NameValueCollection();
        public override NameValueCollection Form { get; } = new NameValueCollection();
        public override NameValueCollection ServerVariables { get; } = new NameValueCollection();
        /// <summary>
        /// Headers win over the query string and the query string wins over the form, e.g. a key
        /// set both as a header and as a form field yields the header value. Cookies and server
        /// variables are not searched.
        /// </summary>
        public override string this[string pKey] => mHeaders[pKey] ?? QueryString[pKey] ?? Form[pKey];
        public override string HttpMethod => Method;
        public override string RawUrl => "/Home/Index";
        public override string[] UserLanguages => null;
        public override WindowsIdentity LogonUserIdentity => null;
    }

    public class FakeResponse : HttpResponseBase
    {
        readonly HttpCookieCollection mCookies = new HttpCookieCollection();
        public override HttpCookieCollection Cookies => mCookies;
        /// <summary>
        /// Starts at 200, so a response the action never touches reads as success.
        /// </summary>
        public override int StatusCode { get; set; } = 200;
        public override string StatusDescription { get; set; }
        public override bool IsClientConnected => true;
    }

    public class FakeContext : HttpContextBase
    {
        readonly FakeRequest mRequest = new FakeRequest();
        readonly FakeResponse mResponse = new FakeResponse();
        readonly FakeSession mSession = new FakeSession();
        public override HttpRequestBase Request => mRequest;
        public override HttpResponseBase Response => mResponse;
        public override HttpSessionStateBase Session => mSession;
        public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();
        /// <summary>
        /// An identity with an empty name and no roles, so the user reads as not authenticated.
        /// </summary>
        public override IPrincipal User { get; set; } = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);

        public T Controller<T>(T pController) where T : Controller
        {
            // Route data is empty, so any route value the action looks up is absent.
            pController.ControllerContext = new ControllerContext(this, new RouteData(), pController);
            // No view engines are registered, so no view files are searched for.
            pController.ViewEngineCollection = new ViewEngineCollection();
            // Returns the same controller so a test can call an action directly on the result.
            return pController;
        }
    }
}
