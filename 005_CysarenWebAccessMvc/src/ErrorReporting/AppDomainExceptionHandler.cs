using System;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Provides a class to register and react on unhandled appdomain exceptions (<see cref="AppDomain.UnhandledException"/>.
    /// </summary>
    public class AppDomainExceptionHandler : IExceptionHandler
    {
        /// <inheritdoc />
        public event EventHandler<UnhandledExceptionEventArgs> ExceptionOccurred;

        /// <inheritdoc />
        public void Register()
        {
            // Every call adds another handler, so calling this twice raises ExceptionOccurred
            // twice for one exception.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                ExceptionOccurred?.Invoke(this, args);
            };
        }
    }
}
