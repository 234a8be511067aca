using System;
using System.Threading.Tasks;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    public class TaskSchedulerUnobservedExceptionHandler : IExceptionHandler
    {
        public event EventHandler<UnhandledExceptionEventArgs> ExceptionOccurred;

        public void Register()
        {
            // An unobserved task exception does not end the process, so it is reported as not terminating.
            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                ExceptionOccurred?.Invoke(this, new UnhandledExceptionEventArgs(args.Exception, false));
                args.SetObserved();
            };
        }
    }
}
