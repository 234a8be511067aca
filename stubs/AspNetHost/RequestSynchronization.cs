// Stand-in for the request synchronization context of IIS's ASP.NET, which Mono's System.Web does not have: without it
// MVC finishes an awaited action on a pool thread where HttpContext.Current is null. Web.config registers the module.
using System.Threading;
using System.Web;

namespace AspNetHost
{
    /// <summary>Gives each request a synchronization context bound to its HttpContext.</summary>
    public sealed class RequestSynchronizationModule : IHttpModule
    {
        public void Init(HttpApplication pApplication)
        {
            pApplication.BeginRequest += (pSender, pArgs) =>
                SynchronizationContext.SetSynchronizationContext(new RequestSynchronizationContext(((HttpApplication)pSender).Context));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Runs the callbacks sent or posted to it with the request's HttpContext.Current.</summary>
    public sealed class RequestSynchronizationContext : SynchronizationContext
    {
        readonly HttpContext mContext;

        public RequestSynchronizationContext(HttpContext pContext)
        {
            mContext = pContext;
        }

        public override void Send(SendOrPostCallback pCallback, object pState)
        {
            Run(pCallback, pState);
        }

        public override void Post(SendOrPostCallback pCallback, object pState)
        {
            ThreadPool.QueueUserWorkItem(s => Run(pCallback, s), pState);
        }

        public override SynchronizationContext CreateCopy()
        {
            return new RequestSynchronizationContext(mContext);
        }

        void Run(SendOrPostCallback pCallback, object pState)
        {
            HttpContext lPrevious = HttpContext.Current;
            SynchronizationContext lPreviousContext = Current;
            HttpContext.Current = mContext;
            SetSynchronizationContext(this);
            try
            {
                pCallback(pState);
            }
            finally
            {
                HttpContext.Current = lPrevious;
                SetSynchronizationContext(lPreviousContext);
            }
        }
    }
}
