/*
 * Writes debug messages only while AppModel.DebugLogEnabled is set, and manages archives of the
 * debug log directory in a separate compressed directory. ZipAllLogFiles packs everything under
 * AppModel.DebugLogDir into a timestamped zip and then deletes the top-level files there.
 * GetAllZipFiles, DeleteZipFile and SendZip then work on the compressed directory, each taking a
 * bare file name. SendZip posts one archive as a form upload to AppModel.BugReportUrl and throws
 * when the reply status is not 200.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using Cysaren.Diagnostics.Logging;
using Cysaren.ExtensionMethods;
using Cysaren.Net;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors",
        Justification = "No static classes because of guidelines C1.4")]
    public static class DebugLog
    {
        /// <summary>
        /// The flag is read on every call, so switching it takes effect at once; while it is off,
        /// messages are dropped without notice.
        /// </summary>
        public static void Log(string pMessage)
        {
            if (AppModel.DebugLogEnabled)
            {
                Cysaren.Diagnostics.Logging.Log.LogDebug(pMessage);
            }
        }

        public static void SendZip(string pFilename, string pSender = null)
        {
            // Rejects any name with a directory part: "..\\web.config" reduces to "web.config" and
            // fails, so the file must lie directly in the compressed directory.
            if (Path.GetFileName(pFilename) != pFilename)
            {
                throw new ArgumentException("Invalid Filename");
            }

            var fullpath = Path.Combine(AppModel.DebugLogDirCompressed, pFilename);
            if (!File.Exists(fullpath))
            {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Site.CouldNotFindTheFollowingFile, fullpath));
            }

            var subjectText = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} - Debug Log",
                "SpaceObServer Web Access",
                AppModel.VersionNumber.ToString());

            var bodyText = string.Format(
                CultureInfo.InvariantCulture,
                "A debug log about {0} is attached.",
                "SpaceObServer Web Access");

            // Form fields sent to the bug report endpoint; a null sender turns into the value
            // "<>".
            var httpClientData = new System.Collections.Generic.Dictionary<string, string>
            {
                { "cysaren_support_email", "support@vendor.example" },
                { "MailFrom", "<" + pSender + ">" },
                { "MailSubject", subjectText },
                { "MailBody", bodyText },
                { "HtmlMail", "1" }
            };

            var httpForm = new HttpForm(AppModel.BugReportUrl);
            foreach (var item in httpClientData)
            {
                httpForm.SetValue(item.Key, item.Value);
            }

            httpForm.AttachFile("Bugreport", fullpath);
            using (HttpWebResponse webResponse = httpForm.Submit())
            {
                // Every status other than 200, other 2xx codes included, becomes an HttpException
                // that carries that status.
                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new System.Web.HttpException((int)webResponse.StatusCode, StringExtensions.FormatString("Http {0} failed.", webResponse.Method));
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read. It is empty when the compressed directory is missing;
        /// otherwise it holds the .zip files, newest first by UTC creation time.
        /// </summary>
        public static System.Collections.Generic.IList<DebugLogZipFile> GetAllZipFiles
        {
            get
            {
                var result = new System.Collections.Generic.List<DebugLogZipFile>();

                if (Directory.Exists(AppModel.DebugLogDirCompressed))
                {
                    var dir = new DirectoryInfo(AppModel.DebugLogDirCompressed);
                    var files = dir.GetFiles();
                    foreach (var item in files)
                    {
                        // The extension check is case-sensitive, so a file ending in ".ZIP" is
                        // left out.
                        if (item.Extension == ".zip")
                        {
                            result.Add(new DebugLogZipFile()
                            {
                                Filename = item.Name,
                                Fullpath = item.FullName,
                                CreateDatePlain = item.CreationTimeUtc
                            });
                        }
                    }                    
                }

                result.Sort((x, y) =>
                {
                    // y comes before x here, which makes the sort descending.
                    return DateTime.Compare(y.CreateDatePlain, x.CreateDatePlain);
                });

                return result;
            }
        }

        public static DebugLogZipFile ZipAllLogFiles()
        {
            // Day and month carry no zero padding, and the time runs down to seconds, so names are
            // unique only per second.
            var dateString = string.Format(CultureInfo.InvariantCulture, "{0:d_M_yyyy_HH_mm_ss}", DateTime.Now);
            var filename = "log_" + dateString + ".zip";
            var fullpath = Path.Combine(AppModel.DebugLogDirCompressed, filename);

            if (!Directory.Exists(AppModel.DebugLogDirCompressed))
            {
                Directory.CreateDirectory(AppModel.DebugLogDirCompressed);
            }

            // Subdirectories are included. CreateFromDirectory throws if the target already
            // exists, as after two calls within one second.
            ZipFile.CreateFromDirectory(AppModel.DebugLogDir, fullpath);

            var file = new FileInfo(fullpath);
            var fileResult = new DebugLogZipFile();
            fileResult.Filename = file.Name;
            fileResult.Fullpath = file.FullName;
            fileResult.CreateDatePlain = file.CreationTime;

            // Runs only after the archive is written, so a failed zip leaves the logs in place.
            DeleteAllLogFiles();

            return fileResult;
        }

        public static void DeleteZipFile(string pFilename)
        {
            if (string.IsNullOrEmpty(pFilename))
            {
                throw new InvalidArgumentException("Filename is null or empty.");
            }

            if (Path.GetFileName(pFilename) != pFilename)
            {
                throw new ArgumentException("Invalid Filename");
            }

            var fullpath = Path.Combine(AppModel.DebugLogDirCompressed, pFilename);
            // A missing file is ignored rather than reported.
            if (File.Exists(fullpath))
            {
                File.Delete(fullpath);
            }
        }

        public static void DeleteAllLogFiles()
        {
            // Deletes only the top-level files; subdirectories and their contents stay.
            if (Directory.Exists(AppModel.DebugLogDir))
            {
                var dir = new DirectoryInfo(AppModel.DebugLogDir);
                var files = dir.GetFiles();

                foreach (var file in files)
                {
                    file.Delete();
                }
            }
        }
    }
}
