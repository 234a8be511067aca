namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// A callback if the error-report should be send.
    /// </summary>
    /// <param name="pEventArgs">The event arguments.</param>
    public delegate void SendErrorReportCallback(EnhancedUnhandledExceptionEventArgs pEventArgs);
}
