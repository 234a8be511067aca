using System;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Extension of <see cref="UnhandledExceptionEventArgs"/> for the <see cref="ErrorReport.CreateReport(object, UnhandledExceptionEventArgs)"/> callback
    /// where additional information can be passed.
    /// </summary>
    public class EnhancedUnhandledExceptionEventArgs : UnhandledExceptionEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnhancedUnhandledExceptionEventArgs"/> class.
        /// </summary>
        /// <param name="pUnhandledExceptionEventArgs">The source exception event arguments.</param>
        public EnhancedUnhandledExceptionEventArgs(UnhandledExceptionEventArgs pUnhandledExceptionEventArgs)
            : base(pUnhandledExceptionEventArgs.ExceptionObject, pUnhandledExceptionEventArgs.IsTerminating)
        {
        }

        /// <summary>
        /// Gets or sets additional runtime information of exception.
        /// </summary>
        /// <value>Additional information.</value>
        public string AdditionalRuntimeInformation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to exit the application.
        /// </summary>
        public bool ExitApplication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the passed exception event has actually been handled and ready for disposal.
        /// </summary>
        public bool Handled { get; set; }
    }
}
