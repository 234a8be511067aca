using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Cysaren.Diagnostics;
using Cysaren.Diagnostics.Logging;
using Cysaren.IO;
using Cysaren.Logging;
using Cysaren.Reflection;
using Cysaren.WebAccessMvc.ErrorReporting.Persistence;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Represents the error report containing the exception summary and the exception detail (<see cref="ExceptionDetail"/>).
    /// </summary>
    public class ErrorReport
    {
        private static readonly ILog cLogger;

        /// <summary>
        /// The report file path/pattern.
        /// </summary>
        public const string cReportFile = "ErrorReport-{0}.xml";

        /// <summary>
        /// The screenshot file path/pattern.
        /// </summary>
        public const string cScreenshotFile = "ErrorReportScreen-{0}.jpg";

        private const string cErrorReportFolderName = "ErrorReports";
        private static readonly string cBackupReportFolder;

        private const int cMaxErrorReportWindowCount = 2;

        private static readonly TimeSpan cErrorWindowCountResetInterval;
        private static int m_ErrorReportWindowCount;
        private static DateTime m_LastErrorReportWindowCreation;

        private static bool m_AutomaticSend;

        private static string m_ErrorReportFolder;
        private static Func<Window> m_ErrorReportWindowCallback;
        private static bool m_LogErrorFailed;
        private static bool m_TakesScreenshot;

        private static Version m_VersionOfKernel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorReport" /> class.
        /// </summary>
        /// <param name="pExceptionSummary">The exception summary.</param>
        /// <param name="pExceptionDetail">The exception detail.</param>
        private ErrorReport(string pExceptionSummary, ExceptionDetail pExceptionDetail)
        {
            if (ReflectionUtils.UserSettings != null)
            {
                // Adds the ErrorReportSettings property to the user settings only if it is not
                // there yet, then reloads so its stored value becomes readable.
                if (ReflectionUtils.UserSettings.Properties.Cast<SettingsProperty>().All(prop => prop.Name != nameof(ErrorReportSettings)))
                {
                    ReflectionUtils.CreateAndAddSetting(nameof(ErrorReportSettings), typeof(ErrorReportSettings), ReflectionUtils.UserSettings);
                    ReflectionUtils.UserSettings.Reload();
                }
            }

            ExceptionSummary = pExceptionSummary;
            ExceptionDetail = pExceptionDetail;
        }

        /// <summary>
        /// Initializes static members of the <see cref="ErrorReport"/> class.
        /// </summary>
        static ErrorReport()
        {
            cLogger = LogManager.GetLogger<ErrorReport>();

            cBackupReportFolder = Path.Combine(Paths.GetProductPath(Environment.SpecialFolder.LocalApplicationData), cErrorReportFolderName);

            cErrorWindowCountResetInterval = TimeSpan.FromMinutes(1);
            // Starts the last window time one interval in the past, so the first error always
            // resets the count and may open a window.
            m_LastErrorReportWindowCreation = DateTime.Now.Subtract(cErrorWindowCountResetInterval);

            m_AutomaticSend = true;

            m_TakesScreenshot = true;

            // Handlers are hooked from the static constructor, so they are active as soon as any
            // member of ErrorReport is first touched.
            RegisterExceptionHandler(new AppDomainExceptionHandler());
            RegisterExceptionHandler(new TaskSchedulerUnobservedExceptionHandler());
        }

        /// <summary>
        /// Gets or sets a callback where additional information about exceptions can be passed.
        /// </summary>
        /// <value>The additional information callback.</value>
        public static ErrorReportAdditionalInformationCallback AdditionalInformationCallback { get; set; }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public static string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application sends error reports silently on creation or stores them for later
        /// (self-service/access via Error Reporting)?
        /// </summary>
        /// <value>
        /// <c>true</c> if the application sends an error report silently; <c>false</c> if it stores a report for later (self-service).
        /// </value>
        public static bool AutomaticSend
        {
            get
            {
                return m_AutomaticSend;
            }

            set
            {
                m_AutomaticSend = value;
            }
        }

        /// <summary>
        /// Gets or sets a callback that receives the exception event arguments before a report is created.
        /// </summary>
        /// <value>The report callback.</value>
        public static SendErrorReportCallback Callback { get; set; }

        /// <summary>
        /// Gets or sets the email address destination.
        /// </summary>
        /// <value>The email address destination.</value>
        public static string EmailAddressDestination { get; set; }

        /// <summary>
        /// Gets or sets the error report folder.
        /// </summary>
        /// <value>The error report folder.</value>
        public static string ErrorReportFolder
        {
            get
            {
                // Falls back to the product folder under LocalApplicationData until
                // InitErrorReporting or a caller sets a folder.
                return m_ErrorReportFolder ?? (m_ErrorReportFolder = cBackupReportFolder);
            }

            set
            {
                m_ErrorReportFolder = value;
            }
        }

        /// <summary>
        /// Gets all saved error reports.
        /// </summary>
        /// <value>All saved error reports.</value>
        public static IEnumerable<ExceptionDetail> SavedErrorReports
        {
            get
            {
                var errorReportProvider = new ErrorReportFileSystemStorageProvider(ErrorReportFolder);
                return errorReportProvider.LoadReports();
            }
        }

        /// <summary>
        /// Gets or sets the screenshot taker.
        /// </summary>
        /// <value>The screenshot taker.</value>
        public IScreenshotTaker ScreenshotTaker { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ErrorReport" /> is silent.
        /// </summary>
        /// <value><c>true</c> if silent; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public static bool Silent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [takes screenshot].
        /// </summary>
        /// <value><c>true</c> if [takes screenshot]; otherwise, <c>false</c>.</value>
        public static bool TakesScreenshot
        {
            get
            {
                // Screenshots are never taken in non-interactive sessions or services, whatever
                // the setting says.
                return m_TakesScreenshot && Environment.UserInteractive && !CysarenUtilsCore.IsService;
            }

            set
            {
                m_TakesScreenshot = value;
            }
        }

        /// <summary>
        /// Gets or sets the application version number.
        /// </summary>
        /// <value>The application version.</value>
        public static Version VersionOfApplication { get; set; }

        /// <summary>
        /// Gets or sets the product kernel version number.
        /// </summary>
        /// <value>The kernel version.</value>
        public static Version VersionOfKernel
        {
            get
            {
                // Defaults to the application version the first time it is read while unset, and
                // keeps that value afterwards.
                return m_VersionOfKernel ?? (m_VersionOfKernel = VersionOfApplication);
            }

            set
            {
                m_VersionOfKernel = value;
            }
        }

        /// <summary>
        /// Gets the exception detail.
        /// </summary>
        /// <value>The exception detail.</value>
        public ExceptionDetail ExceptionDetail { get; private set; }

        /// <summary>
        /// Gets the exception summary.
        /// </summary>
        /// <value>The exception summary.</value>
        public string ExceptionSummary { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the passed exception event is terminating.
        /// </summary>
        /// <value><c>true</c> if the app is terminating; otherwise, <c>false</c>.</value>
        public bool IsTerminating { get; set; }

        /// <summary>
        /// Builds an exception summary string.
        /// </summary>
        /// <param name="pExceptionObject">The exception object.</param>
        /// <returns>The <paramref name="pExceptionObject"/> converted to a human readable string.</returns>
        /// <exception cref="NullReferenceException">Will be thrown if <paramref name="pExceptionObject"/> is null.</exception>
        public static string BuildExceptionSummary(object pExceptionObject)
        {
            // Keeps only the first two non-empty trimmed lines. For example, "Type: message" plus
            // a stack line becomes "Type: message", a newline, then three spaces and the stack
            // line.
            var tmpExceptionLines = pExceptionObject.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToList();
            var tmpExceptionSummary = string.Empty;

            if (tmpExceptionLines.Count > 0)
            {
                tmpExceptionSummary = tmpExceptionLines[0] + Environment.NewLine;
            }

            if (tmpExceptionLines.Count > 1)
            {
                tmpExceptionSummary += "   " + tmpExceptionLines[1];
            }

            return tmpExceptionSummary;
        }

        /// <summary>
        /// Creates an <see cref="ErrorReport"/> from the arguments.
        /// </summary>
        /// <param name="pSender">The sender exception object.</param>
        /// <param name="pException">The exception.</param>
        /// <returns>The built error report.</returns>
        public static ErrorReport CreateReport(object pSender, Exception pException)
        {
            // Wraps the exception as non-terminating, so reports made through this overload never
            // end the process.
            var threadExceptionEventArgs = new ThreadExceptionEventArgs(pException);
            var unhandledExceptionEventArgs = new UnhandledExceptionEventArgs(threadExceptionEventArgs.Exception, false);

            return CreateReport(pSender, unhandledExceptionEventArgs);
        }

        /// <summary>
        /// Creates an <see cref="ErrorReport"/> from the arguments.
        /// </summary>
        /// <param name="pSender">The sender exception object.</param>
        /// <param name="pException">The exception.</param>
        /// <returns>The built error report.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static ErrorReport CreateReport(object pSender, UnhandledExceptionEventArgs pException)
        {
            var enhancedEvents = new EnhancedUnhandledExceptionEventArgs(pException);

            var exceptionObject = pException.ExceptionObject;

            // Callback runs before any report work. Setting Handled stops processing, and the
            // caller then gets null, which HandleReport ignores.
            Callback?.Invoke(enhancedEvents);
            if (enhancedEvents.Handled)
            {
                return null;
            }

            // A missing callback or a null result gives an empty dictionary.
            IDictionary<string, string> dictionary = AdditionalInformationCallback?.Invoke() ?? new Dictionary<string, string>();

            string summary = BuildExceptionSummary(exceptionObject);

            var exceptionDetail = new ExceptionDetail(exceptionObject, enhancedEvents, dictionary);

            var report = new ErrorReport(summary, exceptionDetail)
            {
                ScreenshotTaker = new WindowsScreenshotTaker(),
                IsTerminating = pException.IsTerminating,
            };

            // Screenshot errors are written to the event log and the report goes on without an
            // image.
            if (TakesScreenshot)
            {
                try
                {
                    exceptionDetail.Screenshot = report.ScreenshotTaker.TakeScreenshot();
                }
                catch (Exception ex)
                {
                    WriteErrorToEventLogSafely($"Creating Screenshot failed:\n{ex}");
                }
            }

            try
            {
                EnsureEvtAppender();
                Log.LogError(exceptionDetail.ToString());
            }
            catch (Exception ex)
            {
                // Guards against endless recursion: logging the combined exception goes back
                // through CreateReport, and a second logging failure inside it ends here without
                // recursing again.
                if (!m_LogErrorFailed)
                {
                    m_LogErrorFailed = true;

                    // Combines the logging failure with the original exception. The second item is
                    // null when ExceptionObject is not an Exception.
                    var aggregateEx = new AggregateException(ex, pException.ExceptionObject as Exception);
                    HandleException(null, aggregateEx);
                }

                // That may happen, if the event log can not be accessed.
                m_LogErrorFailed = false;
            }

            return report;
        }

        private static void WriteErrorToEventLogSafely(string pMessage)
        {
            try
            {
                SimpleWindowsEventLog.Write(pMessage, EventLogEntryType.Error);
            }
            catch
            {
                // this is the last place for that exception -> can not log it anywhere!
                cLogger.Debug(pMessage);

                // The exception is rethrown only with a debugger attached; otherwise it is dropped
                // so error handling cannot itself fail.
                if (Debugger.IsAttached)
                {
                    throw;
                }
            }
        }

        private static void HandleException(object pSender, Exception pException)
        {
            ErrorReport errorReport = CreateReport(pSender, pException);
            HandleReport(errorReport);
        }

        /// <summary>
        /// Initializes the error reporting with providing a callback for self-service via window.
        /// </summary>
        /// <param name="pCoreObject">The core object.</param>
        /// <param name="pErrorReportWindowCallback">The BE error report window callback.</param>
        public static void InitErrorReporting(CysarenUtilsCoreObject pCoreObject, Func<Window> pErrorReportWindowCallback)
        {
            m_ErrorReportWindowCallback = pErrorReportWindowCallback;
            InitErrorReporting(pCoreObject);
        }

        /// <summary>
        /// Initializes the error reporting to send all exceptions silently.
        /// </summary>
        /// <param name="pCoreObject">The core object.</param>
        public static void InitSilentErrorReporting(CysarenUtilsCoreObject pCoreObject)
        {
            InitErrorReporting(pCoreObject);
            // Silent is set after the shared init, so it stays true. No report window callback is
            // given on this path.
            Silent = true;
        }

        private static void InitErrorReporting(CysarenUtilsCoreObject pCoreObject)
        {
            ApplicationName = pCoreObject.Product;
            VersionOfApplication = pCoreObject.Version;
            VersionOfKernel = pCoreObject.Version;
            EmailAddressDestination = pCoreObject.ProductMailAddress;
            // This overrides the default folder with a path that includes the product name.
            ErrorReportFolder = Path.Combine(
                Paths.GetProductPath(Environment.SpecialFolder.LocalApplicationData, pCoreObject.Product),
                cErrorReportFolderName);
        }

        /// <summary>
        /// Handles occurring <see cref="AppDomain.UnhandledException" /> events. This is a framework-level main connector
        /// between the appdomain and the exception handler.
        /// </summary>
        /// <param name="pSender">The sender.</param>
        /// <param name="pEventArgs">The event args.</param>
        public static void OnCurrentDomainUnhandledException(object pSender, UnhandledExceptionEventArgs pEventArgs)
        {
            var tmpErrorReport = CreateReport(pSender, pEventArgs);
            HandleReport(tmpErrorReport);
        }

        /// <summary>
        /// Registers the specified exception handler.
        /// </summary>
        /// <param name="pExceptionHandler">The exception handler.</param>
        public static void RegisterExceptionHandler(IExceptionHandler pExceptionHandler)
        {
            pExceptionHandler.Register();
            // Register runs before the subscription. An event raised in between goes to no
            // handler.
            pExceptionHandler.ExceptionOccurred += OnCurrentDomainUnhandledException;
        }

        /// <summary>
        /// Saves an <see cref="ErrorReportSettings"/> object to user settings for later use.
        /// </summary>
        /// <param name="pErrorReportSettings">The user settings to save.</param>
        public static void SaveErrorReportSettingsObject(ErrorReportSettings pErrorReportSettings)
        {
            if (ReflectionUtils.UserSettings == null)
            {
                return;
            }

            try
            {
                // Fails with SettingsPropertyNotFoundException if the property was never added.
                // That is logged at debug level and nothing is saved.
                ReflectionUtils.UserSettings[nameof(ErrorReportSettings)] = pErrorReportSettings;
                ReflectionUtils.UserSettings.Save();
            }
            catch (SettingsPropertyNotFoundException ex)
            {
                cLogger.Debug("Saving user settings failed.", ex);
            }
        }

        /// <summary>
        /// Loads last saved <see cref="ErrorReportSettings"/> settings.
        /// </summary>
        /// <returns>Last saved user settings, otherwise null.</returns>
        public static ErrorReportSettings LoadErrorReportSettingsObject()
        {
            if (ReflectionUtils.UserSettings == null)
            {
                return null;
            }

            try
            {
                // Returns null when the property is missing, and also when it exists but holds no
                // saved value.
                return (ErrorReportSettings)ReflectionUtils.UserSettings[nameof(ErrorReportSettings)];
            }
            catch (SettingsPropertyNotFoundException ex)
            {
                cLogger.Debug("Loading user settings failed. Returning null instead.", ex);
            }

            return null;
        }

        private static void EnsureEvtAppender()
        {
            // Makes sure that errors also reach the Windows application event log at error level;
            // the appender is added at most once.
            if (!Log.Appenders.Where(x => x is EventLogAppender).Cast<EventLogAppender>().Any(y => y.UseApplicationLog))
            {
                var tmpEventLog = new EventLogAppender
                {
                    LogLevel = LogLevel.Error,
                    UseApplicationLog = true
                };
                Log.Appenders.Add(tmpEventLog);
            }
        }

        private static void HandleReport(ErrorReport pErrorReport)
        {
            if (pErrorReport == null)
            {
                return;
            }

            // Silent processing
            if (Silent)
            {
                // In silent mode a terminating error is sent or stored first, and the process then
                // exits with code -1.
                SendSilently(pErrorReport);

                if (pErrorReport.IsTerminating)
                {
                    Environment.Exit(-1);
                }

                return;
            }

            // A non-silent service shows no window, so its report is only logged.
            if (!CysarenUtilsCore.IsService)
            {
                HandleReportWithErrReportWindow(pErrorReport);
            }
        }

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
        private static void HandleReportWithErrReportWindow(ErrorReport pErrorReport)
        {
            // Counting restarts once a minute has passed since the last window opened. With the
            // limit of 2, a third error within that minute shows no window.
            if (m_LastErrorReportWindowCreation.Add(cErrorWindowCountResetInterval) < DateTime.Now)
            {
                m_ErrorReportWindowCount = 0;
            }

            if (m_ErrorReportWindowCount >= cMaxErrorReportWindowCount)
            {
                return;
            }

            m_ErrorReportWindowCount++;
            m_LastErrorReportWindowCreation = DateTime.Now;

            // The window runs on its own STA thread with its own dispatcher, so it can be shown
            // even when the faulting thread is not a UI thread.
            var tmpThread = new Thread(() =>
            {
                // The window callback must have been set through InitErrorReporting. It is called
                // on the new thread, so the window belongs to that thread's dispatcher.
                Window reportWindow = m_ErrorReportWindowCallback();

                reportWindow.Closed += (_, __) =>
                {
                    if (pErrorReport.IsTerminating)
                    {
                        // Stops this thread's dispatcher before exiting; the thread that raised
                        // the error is waiting in Join.
                        reportWindow.Dispatcher.InvokeShutdown();
                        Environment.Exit(-1);
                    }
                };

                UpdateLayoutAndShowReportWindow(pErrorReport, reportWindow);

                // For a terminating error ShowDialog has already pumped messages until close, and
                // Closed has exited the process, so no extra dispatcher loop is started. Otherwise
                // the loop runs what is still queued, then shuts down, so the thread ends.
                if (!pErrorReport.IsTerminating)
                {
                    reportWindow.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(reportWindow.Dispatcher.InvokeShutdown));
                    Dispatcher.Run();
                }
            });

            tmpThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive after the main threads finish.
            tmpThread.IsBackground = true;
            tmpThread.Start();

            // A terminating error blocks the caller until the window closes. Otherwise the runtime
            // would end the process, and the background thread with it, before the user saw the
            // report.
            if (pErrorReport.IsTerminating)
            {
                tmpThread.Join();
            }
        }

        private static void SendSilently(ErrorReport pErrorReport)
        {
            // The true flag is passed when the model is built for silent handling; the window path
            // leaves it out.
            var tmpSender = new ErrorReportViewModel(pErrorReport, true);

            if (m_AutomaticSend)
            {
                tmpSender.SendReport();
            }
            else
            {
                tmpSender.SaveReport();
            }
        }

        private static void UpdateLayoutAndShowReportWindow(ErrorReport pErrorReport, Window pReportWindow)
        {
            var tmpErrorReportViewModel = new ErrorReportViewModel(pErrorReport);

            pReportWindow.DataContext = tmpErrorReportViewModel;
            pReportWindow.ShowDialog();
        }
    }
}
