/*
 * Bundles exception reports into a zip archive and delivers them, returning whether delivery went
 * through. SendReportMail builds the subject and HTML body from the last report and writes every
 * report's text, plus any existing screenshot, into a temporary zip. If DeliverEmail has
 * subscribers, they receive the message; otherwise the zip is posted as a multipart form to the
 * bug report URL, with SMTP as the fallback if that throws. Once delivery succeeds, CleanUp
 * deletes each report's screenshot and its saved XML report file.
 */
using static Cysaren.CysarenUtilsCore;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Net.Mime;
using Cysaren.ExtensionMethods;
using Cysaren.IO;
using Cysaren.Logging;
using Cysaren.WebAccessMvc.Models;
using Attachment = System.Net.Mail.Attachment;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Helper class to send error reports via email
    /// </summary>
    public static class ErrorReportSending
    {
        /// <summary>
        /// Event invoked instead of sending the email
        /// </summary>
        public static event EventHandler<MailEventArgs> DeliverEmail;

        /// <summary>
        /// Deletes all files found in <paramref name="pExceptionDetails"/>
        /// </summary>
        /// <param name="pExceptionDetails"></param>
        private static void CleanUp(IEnumerable<ExceptionDetail> pExceptionDetails)
        {
            // For each report, two files may be deleted: its screenshot and
            // ErrorReport-{ReportId}.xml in the error report folder. Each is deleted only if it
            // exists.
            foreach (ExceptionDetail error in pExceptionDetails)
            {
                if (!string.IsNullOrEmpty(error.ScreenshotPath) && File.Exists(error.ScreenshotPath))
                {
                    File.Delete(error.ScreenshotPath);
                }

                string logFileName = Path.Combine(ErrorReport.ErrorReportFolder,
                    "ErrorReport-{0}.xml".FormatString(error.ReportId)
                );

                if (File.Exists(logFileName))
                {
                    File.Delete(logFileName);
                }
            }
        }

        private static string GetBody(ExceptionDetail pErrorReport)
        {
            // Pads the label to 25 characters, so the 18-character "Error report from:" is
            // followed by 7 spaces and then the user's email. A blank line separates this header
            // from the report's full text.
            return ("{0,-25}{1} " + Environment.NewLine + Environment.NewLine + "{2}").FormatString(
                "Error report from:", pErrorReport.UserEmail, pErrorReport.ToString());
        }

        private static string GetBody(IEnumerable<ExceptionDetail> pErrorReports)
        {
            // An empty sequence yields an empty string; otherwise each report's body is followed
            // by a dashed separator line.
            string result = string.Empty;
            pErrorReports.ForEach(error =>
            {
                result += GetBody(error) +
                          "-----------------------------------------" + Environment.NewLine;
            });

            return result;
        }

        private static string GetSubject(ExceptionDetail pErrorReport)
        {
            // Combines the application name with its kernel version, as "<ApplicationName> Error
            // Log V<KernelVersion>".
            return "{0} Error Log V{1}".FormatString(pErrorReport.AppInfo.ApplicationName,
                pErrorReport.AppInfo.KernelVersion);
        }

        private static async Task<HttpResponseMessage> HttpPost(Uri pUri, Dictionary<string, string> pPairs,
            string pFile)
        {
            string fileName = Path.GetFileName(pFile);
            // The file is opened for the whole request because StreamContent reads from the stream
            // while PostAsync sends it.
            using (FileStream binaryFileStream = File.Open(pFile, FileMode.Open))
            using (StreamContent fileStreamContent = new StreamContent(binaryFileStream))
            {
                using (HttpClient client = new HttpClient())
                {
                    // Builds the User-Agent from a fixed prefix plus the product name and short
                    // version, joined by a slash.
                    string userAgent = string.Format("madExcept {0}/{1}", CoreObject.ProductVarName, CoreObject.VersionShort);
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
                    using (MultipartFormDataContent formData = new MultipartFormDataContent {
                        {fileStreamContent, "Bugreport", fileName}
                    })
                    {
                        // Each StringContent is kept in a list so it can be disposed once the post
                        // has completed.
                        List<(string key, StringContent content)> formStrings = pPairs.Select(p=>{
                            var content = new StringContent(p.Value);
                            return (p.Key, content);
                        }).ToList();

                        foreach (var (key, content) in formStrings)
                        {
                            formData.Add(content, key);
                        }

                        // Returns the response whatever its status code; SendViaHttp decides
                        // whether the status counts as failure.
                        HttpResponseMessage result = await client.PostAsync(pUri, formData).ConfigureAwait(false);
                        foreach (var (_, content) in formStrings)
                        {
                            content.Dispose();
                        }

                        return result;
                    }
                }
            }
        }
        
        /// <summary>
        /// Send an email with all error reports.
        /// </summary>
        /// <param name="pErrorReports">Error reports to send</param>
        /// <param name="pEmailDestination">Email address to send to</param>
        /// <param name="pEmailSource">Optional email address which is used as value for the FROM header. <b>This email address must not
        /// match the address you've used for <paramref name="pEmailDestination"/> parameter</b></param>
        /// <returns>True if mail has been submitted or false if not.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool SendReportMail(IEnumerable<ExceptionDetail> pErrorReports, string pEmailDestination,
            string pEmailSource = null)
        {
            // Needs at least one report, because Last throws on an empty sequence. The subject,
            // body and sender all come from the last report, while the zip holds every report.
            ExceptionDetail[] errorReports = pErrorReports as ExceptionDetail[] ?? pErrorReports.ToArray();
            ExceptionDetail last = errorReports.Last();
            bool hasScreenshot = !string.IsNullOrEmpty(last.ScreenshotPath) && File.Exists(last.ScreenshotPath);
            string subject = GetSubject(last);
            string body = "<pre>" + GetBody(last) + "</pre>";
            if (hasScreenshot)
            {
                // Inserts "Screenshot attached" right after the first line break. The header line
                // therefore stays first, the note fills the line after it, and the blank separator
                // line follows.
                int endOfFirstLine = body.IndexOf(Environment.NewLine, StringComparison.Ordinal);
                body = body.Insert(endOfFirstLine + Environment.NewLine.Length, "Screenshot attached" + Environment.NewLine);
            }

            // An explicit source address wins over the email stored in the last report.
            string fromAddress = pEmailSource ?? last.UserEmail;

            using (TempFile zipTemp = new TempFile("CysarenErrorReport.zip"))
            {
                WriteFilesToZip(zipTemp, errorReports);
                try
                {
                    // A subscribed handler replaces both delivery paths entirely. In this case it
                    // gets a plain-text body built from all reports, not the HTML body of the last
                    // one.
                    if (DeliverEmail == null)
                    {
                        try
                        {
                            // Any exception from the HTTP path, including a non-success status,
                            // sends the same message again through SMTP.
                            SendViaHttp(zipTemp, subject, body, fromAddress, pEmailDestination);
                        }
                        catch (Exception)
                        {
                            SendViaSMTP(zipTemp, subject, body, fromAddress, pEmailDestination);
                        }
                    }
                    else
                    {
                        // The handler receives the path of the TempFile, which is disposed when
                        // this using block ends.
                        var resendEventArgs = new MailEventArgs(GetBody(errorReports),
                            GetSubject(errorReports.Last()), new List<string>() { zipTemp.FilePath });
                        DeliverEmail(null, resendEventArgs);
                    }
                }
                catch (Exception)
                {
                    // Reached if the fallback SMTP send or a DeliverEmail handler throws. In that
                    // case CleanUp is skipped, so the screenshots and report files stay on disk.
                    return false;
                }
                // Runs only after delivery returned without an exception.
                CleanUp(errorReports);
            }

            return true;
        }

        private static void SendViaHttp(TempFile pZipFile, string pSubject, string pBody, string pFromAddress, string pEmailDestination)
        {
            Dictionary<string, string> postParams = new Dictionary<string, string>
                {
                    {"cysaren_support_email", pEmailDestination},
                    {"MailFrom", "<" + pFromAddress + ">"},
                    {"MailSubject", pSubject},
                    {"MailBody", pBody},
                    {"HtmlMail", "1"}
                };
            
            // Result blocks until the post completes. A failure from the post arrives wrapped in
            // an AggregateException, which the caller's catch still handles.
            HttpResponseMessage response = Task.Run( () => HttpPost(AppModel.BugReportUrl, postParams, pZipFile.FilePath)).Result;

            if (!response.IsSuccessStatusCode)
            {
                // Turns an error status into an exception so that SendReportMail falls back to
                // SMTP.
                throw new HttpRequestException(String.Format("Sending the HTTP request failed. Status Code = {0}", (int)response.StatusCode));
            }
        }

        private static void SendViaSMTP(TempFile pZipFile, string pSubject, string pBody, string pFromAddress, string pEmailDestination)
        {
            // A null or empty sender is replaced by a fixed fallback address, because MailAddress
            // needs a value.
            if (pFromAddress.IsNullOrEmpty())
                pFromAddress = "anonymousbugreport@vendor.example";

            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(pFromAddress);
                mail.To.Add(new MailAddress(pEmailDestination));
                mail.Body = pBody;
                mail.Subject = pSubject;
                mail.IsBodyHtml = true;
                // The attachment is the zip archive written by WriteFilesToZip.
                mail.Attachments.Add(new Attachment(pZipFile.FilePath, new ContentType("application/zip")));

                using (SmtpClient smtpClient = new SmtpClient())
                {
                    // The server setting is "host" or "host:port". For example, "mail.local:587"
                    // uses port 587, and "mail.local" alone uses the default of 25. A non-numeric
                    // port makes int.Parse throw, and that exception reaches SendReportMail, which
                    // then returns false.
                    string[] lServer = AppModel.BugReportSmtpServer.Split(':');
                    smtpClient.Host = lServer[0];
                    smtpClient.Port = lServer.Length > 1 ? int.Parse(lServer[1], CultureInfo.InvariantCulture) : 25;
                    smtpClient.Send(mail);
                }
            }
        }

        private static void WriteFilesToZip(TempFile pTempZip, IEnumerable<ExceptionDetail> pExceptionDetails)
        {
            // The timestamp is computed once, so every report in the archive shares the same
            // folder prefix.
            string prefix = DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss", CultureInfo.InvariantCulture) + "-";

            List<TempFile> tempFiles = new List<TempFile>();
            try
            {
                // Create mode writes a new archive at the temporary zip path.
                using (ZipArchive archive = ZipFile.Open(pTempZip.FilePath, ZipArchiveMode.Create))
                {
                    foreach (ExceptionDetail exceptionDetail in pExceptionDetails)
                    {
                        // Each report's body is saved as its own text file so it can be added with
                        // CreateEntryFromFile.
                        TempFile tempFile = new TempFile(".jnr");
                        tempFiles.Add(tempFile);
                        Files.SaveToTxtFile(GetBody(exceptionDetail), tempFile.FilePath);

                        // Entries are grouped per report under "<timestamp>-<ReportId>/", so a
                        // report's text and its screenshot end up in the same folder.
                        archive.CreateEntryFromFile(tempFile.FilePath, prefix + exceptionDetail.ReportId + "/" + tempFile.FileName);
                        if (!string.IsNullOrEmpty(exceptionDetail.ScreenshotPath) && File.Exists(exceptionDetail.ScreenshotPath))
                        {
                            // Uses only the screenshot's file name, so the entry does not carry
                            // the original directory structure.
                            string s = new FileInfo(exceptionDetail.ScreenshotPath).Name;
                            archive.CreateEntryFromFile(exceptionDetail.ScreenshotPath, prefix + exceptionDetail.ReportId + "/" + s);
                        }
                    }
                }
            }
            finally
            {
                // The text files are disposed only after the archive is closed, since
                // CreateEntryFromFile reads them while writing, and also when writing failed.
                tempFiles.ForEach(t => t.Dispose());
            }
        }
    }
}
