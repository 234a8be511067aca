using System;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Turns unhandled exceptions into an event once Register has been called.
    /// </summary>
    public interface IExceptionHandler
    {
        /// <summary>
        /// Occurs when there excisting an exception.
        /// </summary>
        event EventHandler<UnhandledExceptionEventArgs> ExceptionOccurred;

        /// <summary>
        /// Registers an exception handler to events (current AppDomain for example) .
        /// </summary>
        void Register();
    }
}
