/*
 * Configures the error-report component and writes exception reports to the report folder on disk.
 * SetupErrorReportingForApp sets the report settings and registers a callback that hands out the
 * static extra-information dictionary. SaveErrorReport fills that dictionary, builds a report from
 * the exception, saves its details through a file-system storage provider, then empties the
 * dictionary. SetupErrorReportingForSetup only creates the folder and fills the core product
 * fields the first time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using Cysaren.WebAccessMvc.ErrorReporting;
using Cysaren.WebAccessMvc.ErrorReporting.Persistence;
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    public class ErrorReportWrapper
    {
        /// <summary>
        /// Shared static state, passed to the report through the callback while a report is being
        /// made; SaveErrorReport makes one report at a time.
        /// </summary>
        private static Dictionary<string, string> m_AdditionalInformation = new Dictionary<string, string>();
        public string Details { get; set; }
        public DateTime PlainDate { get; set; }
        public string Date { get; set; }

        public static void SetupErrorReportingForSetup()
        {
            Directory.CreateDirectory(AppModel.cPathToErrorReportDir);
            // A null Product marks the core object as not yet set up, so later calls skip
            // Initialize.
            if (CysarenUtilsCore.CoreObject.Product == null)
            {
                CysarenUtilsCore.CoreObject.ProductVarName = "SpaceObServer";
                CysarenUtilsCore.CoreObject.Product = "SpaceObServer Web Access";
                CysarenUtilsCore.CoreObject.Version = AppModel.FullVersionNumber;
                CysarenUtilsCore.CoreObject.ArticleNumber = 360;
                CysarenUtilsCore.Initialize();
            }
        }

        public static void SetupErrorReportingForApp()
        {
            Directory.CreateDirectory(AppModel.cPathToErrorReportDir);
            ErrorReport.Silent = true;
            ErrorReport.ApplicationName = "SpaceObServer Web Access";
            CysarenUtilsCore.CoreObject.Product = "SpaceObServer Web Access";
            ErrorReport.EmailAddressDestination = "errorreports@vendor.example";
            ErrorReport.VersionOfApplication = AppModel.FullVersionNumber;
            ErrorReport.AutomaticSend = false;
            ErrorReport.TakesScreenshot = false;
            ErrorReport.ErrorReportFolder = AppModel.cPathToErrorReportDir;

            // The callback reads the field at call time, so it yields whichever dictionary
            // SaveErrorReport has set up for the current report.
            ErrorReport.AdditionalInformationCallback = OnErrorReportAdditionalInformationCallback;
        }

        /// <summary>
        /// On a static method this locks on the type object, so concurrent callers wait instead of
        /// overwriting each other's dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SaveErrorReport(Exception pException, Dictionary<string, string> pAdditionalInfo = null)
        {
            // Expiry exceptions produce no report; the method returns before the dictionary is
            // touched.
            if (pException is OleServiceExpiredException || pException is CurrentUserExpiredException)
            {
                return;
            }

            m_AdditionalInformation.Clear();
            if (pAdditionalInfo != null)
            {
                // The field is pointed at the caller's dictionary rather than copied, so the
                // callback sees the caller's entries directly.
                m_AdditionalInformation = pAdditionalInfo;
            }

            var eventArgs = new UnhandledExceptionEventArgs(pException, false);
            var report = ErrorReport.CreateReport(null, eventArgs);
            var errorReportProvider = new ErrorReportFileSystemStorageProvider(ErrorReport.ErrorReportFolder);
            errorReportProvider.SaveReport(report.ExceptionDetail);
			// The field may reference the caller's dictionary, so this Clear empties the caller's
			// dictionary as well.
			m_AdditionalInformation.Clear();
		}

        private static IDictionary<string, string> OnErrorReportAdditionalInformationCallback()
        {
            return m_AdditionalInformation;
        }
    }
}
