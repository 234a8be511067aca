/*
 * Writes an ExceptionDetail into a folder as an XML file, with its screenshot as a JPEG beside it,
 * and reads all such XML files back. Both names come from ErrorReport's format strings filled with
 * the report id, and loading fills that slot with a wildcard to find them.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Cysaren.WebAccessMvc.ErrorReporting.Persistence
{
    /// <summary>
    /// Keeps error reports as ErrorReport-{id}.xml (and ErrorReportScreen-{id}.jpg) in a folder.
    /// </summary>
    public class ErrorReportFileSystemStorageProvider
    {
        /// <summary>
        /// Building an XmlSerializer generates serialization code, so one instance is shared by
        /// every provider.
        /// </summary>
        private static readonly XmlSerializer cSerializer = new XmlSerializer(typeof(ExceptionDetail));
        private readonly string m_Folder;

        public ErrorReportFileSystemStorageProvider(string pFolder)
        {
            m_Folder = pFolder;
        }

        public void SaveReport(ExceptionDetail pExceptionDetail)
        {
            // Creates missing parent folders too, and does nothing when the folder exists.
            Directory.CreateDirectory(m_Folder);
            if (pExceptionDetail.Screenshot != null)
            {
                // ScreenshotPath is set before serializing, so the XML written below records where
                // the image went.
                pExceptionDetail.ScreenshotPath = Path.Combine(m_Folder, string.Format(ErrorReport.cScreenshotFile, pExceptionDetail.ReportId));
                pExceptionDetail.Screenshot.Save(pExceptionDetail.ScreenshotPath, ImageFormat.Jpeg);
            }

            using (FileStream lStream = File.Create(Path.Combine(m_Folder, string.Format(ErrorReport.cReportFile, pExceptionDetail.ReportId))))
            {
                cSerializer.Serialize(lStream, pExceptionDetail);
            }
        }

        /// <summary>
        /// The stored reports; a file that is not a readable report is passed over.
        /// </summary>
        public IEnumerable<ExceptionDetail> LoadReports()
        {
            var lReports = new List<ExceptionDetail>();
            if (!Directory.Exists(m_Folder))
            {
                return lReports;
            }

            // With "*" in the id slot the format string becomes a search pattern matching every
            // report id.
            foreach (string lFile in Directory.GetFiles(m_Folder, string.Format(ErrorReport.cReportFile, "*")))
            {
                try
                {
                    using (FileStream lStream = File.OpenRead(lFile))
                    {
                        // XmlSerializer reports XML that does not fit ExceptionDetail as
                        // InvalidOperationException; other I/O errors still propagate.
                        lReports.Add((ExceptionDetail)cSerializer.Deserialize(lStream));
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // Not a report written by this provider.
                }
                catch (XmlException)
                {
                    // A damaged file.
                }
            }

            return lReports;
        }
    }
}
