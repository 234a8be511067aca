/*
 * Holds the data of one error report, gathered once at construction from the exception object, the
 * current process and the loaded assemblies, and turned into plain text by ToString. The
 * parameterless constructors and public setters let XmlSerializer rebuild ExceptionDetail and
 * ExceptionInformation from a stored file. The screenshot is kept out of the XML, and only its
 * path is stored. A serializable key/value pair and event arguments for a mail's body, subject and
 * attachment paths sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// The full content of an error report: the exception, the application's state and its loaded assemblies.
    /// It round-trips through XML serialization, which is how reports are stored.
    /// </summary>
    public class ExceptionDetail
    {
        public ExceptionDetail()
        {
        }

        public ExceptionDetail(object pExceptionObject, EnhancedUnhandledExceptionEventArgs pEventArgs, IDictionary<string, string> pAdditionalInformation)
        {
            // The id is 17 digits of local time down to milliseconds in invariant culture, a
            // hyphen, then the first 8 of the GUID's 32 hex digits. The GUID part keeps ids, and
            // so file names, apart for two reports made in the same millisecond.
            ReportId = DateTime.Now.ToString("yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            ExceptionInfo = new ExceptionInformation(pExceptionObject, pEventArgs);
            // ApplicationInformation must read what it needs from the process inside its
            // constructor, because the process object is disposed right after.
            using (Process lProcess = Process.GetCurrentProcess())
            {
                AppInfo = new ApplicationInformation(lProcess, pAdditionalInformation);
            }

            // A dynamic assembly has no file, and one loaded from bytes has an empty Location, so
            // neither gives AssemblyInformation a path to read.
            Assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => new AssemblyInformation(a.Location))
                .ToList();
        }

        public string ReportId { get; set; }

        public string UserEmail { get; set; }

        public string ScreenshotPath { get; set; }

        /// <summary>
        /// A Bitmap cannot go through XmlSerializer; the storage provider saves it as a JPEG and
        /// records its place in ScreenshotPath.
        /// </summary>
        [XmlIgnore]
        public Bitmap Screenshot { get; set; }

        public ExceptionInformation ExceptionInfo { get; set; }

        public ApplicationInformation AppInfo { get; set; }

        /// <summary>
        /// Starts empty so ToString can loop over it even on an object made by the parameterless
        /// constructor.
        /// </summary>
        public List<AssemblyInformation> Assemblies { get; set; } = new List<AssemblyInformation>();

        public override string ToString()
        {
            var lText = new StringBuilder();
            // A report read back without these parts gets an empty line in their place instead of
            // an exception.
            lText.AppendLine(ExceptionInfo?.ToString());
            lText.AppendLine(AppInfo?.ToString());
            lText.AppendLine("Assemblies:");
            foreach (AssemblyInformation lAssembly in Assemblies)
            {
                lText.AppendLine(lAssembly.ToString());
            }

            return lText.ToString();
        }
    }

    /// <summary>
    /// The exception of a report: when it happened, its type, message and the full text with inner exceptions.
    /// </summary>
    public class ExceptionInformation
    {
        public ExceptionInformation()
        {
        }

        public ExceptionInformation(object pExceptionObject, EnhancedUnhandledExceptionEventArgs pEventArgs)
        {
            ExceptionTime = DateTime.Now;
            // The thrown object need not be an Exception; then Message falls back to its string
            // form. A null object gives a null type and empty texts.
            var lException = pExceptionObject as Exception;
            ExceptionType = pExceptionObject?.GetType().FullName;
            Message = lException != null ? lException.Message : Convert.ToString(pExceptionObject, System.Globalization.CultureInfo.InvariantCulture);
            // For an Exception this is Exception.ToString: type, message, inner exceptions and
            // stack trace.
            FullText = Convert.ToString(pExceptionObject, System.Globalization.CultureInfo.InvariantCulture);
            // Without event arguments the exception counts as not terminating.
            IsTerminating = pEventArgs != null && pEventArgs.IsTerminating;
            AdditionalRuntimeInformation = pEventArgs?.AdditionalRuntimeInformation;
        }

        public DateTime ExceptionTime { get; set; }

        public string ExceptionType { get; set; }

        public string Message { get; set; }

        public string FullText { get; set; }

        public bool IsTerminating { get; set; }

        public string AdditionalRuntimeInformation { get; set; }

        public override string ToString()
        {
            var lText = new StringBuilder();
            // The label is padded to 25 characters, left aligned, so the values line up in one
            // column.
            lText.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-25}{1}", "Date/time:", ExceptionTime));
            lText.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-25}{1}", "Exception type:", ExceptionType));
            lText.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-25}{1}", "Message:", Message));
            if (!string.IsNullOrEmpty(AdditionalRuntimeInformation))
            {
                lText.AppendLine(AdditionalRuntimeInformation);
            }

            lText.AppendLine(FullText);
            return lText.ToString();
        }
    }

    /// <summary>
    /// Unlike KeyValuePair, whose properties are read-only, this has a parameterless constructor
    /// and setters, which XmlSerializer needs.
    /// </summary>
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey pKey, TValue pValue)
        {
            Key = pKey;
            Value = pValue;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }

    public class MailEventArgs : EventArgs
    {
        public MailEventArgs(string pBody, string pSubject, List<string> pAttachmentPaths)
        {
            Body = pBody;
            Subject = pSubject;
            AttachmentPaths = pAttachmentPaths;
        }

        public string Body { get; }

        public string Subject { get; }

        public List<string> AttachmentPaths { get; }
    }
}
