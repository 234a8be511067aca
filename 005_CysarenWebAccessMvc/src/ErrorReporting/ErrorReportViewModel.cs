using Cysaren.WebAccessMvc.ErrorReporting.Persistence;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// What the error report window shows and does: send the report, or keep it in the report folder.
    /// </summary>
    public class ErrorReportViewModel
    {
        public ErrorReportViewModel(ErrorReport pErrorReport, bool pSilent = false)
        {
            Report = pErrorReport;
            Silent = pSilent;
        }

        public ErrorReport Report { get; }

        public bool Silent { get; }

        public string ExceptionSummary
        {
            get { return Report.ExceptionSummary; }
        }

        public string UserEmail
        {
            get { return Report.ExceptionDetail.UserEmail; }
            set { Report.ExceptionDetail.UserEmail = value; }
        }

        /// <summary>
        /// Sends the report; one that cannot be sent is saved, so it can be sent later.
        /// </summary>
        public bool SendReport()
        {
            if (ErrorReportSending.SendReportMail(new[] { Report.ExceptionDetail }, ErrorReport.EmailAddressDestination, UserEmail))
            {
                return true;
            }

            SaveReport();
            return false;
        }

        public void SaveReport()
        {
            new ErrorReportFileSystemStorageProvider(ErrorReport.ErrorReportFolder).SaveReport(Report.ExceptionDetail);
        }
    }
}
