namespace Cysaren.WebAccessMvc.Classes
{
    public static class Constants
    {
        public static readonly string OleServiceFromSession  = "OleServiceFromSession";
        public static readonly string VisibleRoots = "VisibleRoots";
        public static readonly string ReturnUrl = "ReturnUrl";
        /// <summary>
        /// If a filename is longer than this value, the hash of the filename is used instead of the whole filename.
        /// </summary>
        public static readonly int FilenameThresholdForHash = 64;
        /// <summary>
        /// Amount of milliseconds to refresh while cancelling export1 list (current and pending)
        /// (see LwRequestManager.CancelDownload, DownloadLists.CancelExportListDownload) and 
        /// before refreshing another time while waiting after cancel before starting a new export list (if its not possible to wait on task end).
        /// </summary>
        public static readonly int RequestCancellationSleepInterval = 100;
        /// <summary>
        /// Amount of milliseconds to wait before checking if the RequestManager is finished
        /// with previous work since export list or json operations are just aborted but
        /// the thread still might continue to check operation contexts (see ExportList.aspx).
        /// </summary>
        public static readonly int ExportListTrialDelay = 500;
        /// <summary>
        /// Additional amount that is added to every filesize before the LanguageWeaverStorageSizeCheck
        /// has to be done due to inexact reading from CheckJobRunDataPartialStorageSize.
        /// </summary>
        public static readonly double LicenseBuffer = 1.02;
        public const string cValidMinimumGlobalOptionsAppVersion = "7.0";
    }
}
