/*
 * Writes messages to the Windows event log under one fixed source name. WriteException formats an
 * exception into labeled lines (full text, HResult, message, source, target method, stack trace)
 * and passes them to Write with the chosen entry type, Error by default.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Web;

namespace Cysaren.WebAccessMvc.Classes
{
    public static class EventLogger
    {
        public static void WriteException(Exception pException, string pAdditionalInfo = null, EventLogEntryType pEventLogEntryType = EventLogEntryType.Error)
        {
            var b = new StringBuilder();

            b.AppendLine("Exception: " + pException);
            b.AppendLine("HResult: " + pException.HResult);
            b.AppendLine("Message: " + pException.Message);
            b.AppendLine("Source: " + pException.Source);
            b.AppendLine("Method: " + pException.TargetSite);
            b.AppendLine("Stacktrace: " + pException.StackTrace);
            // The optional lines appear only for non-null values, so a null additional info or
            // inner exception adds nothing.
            if (pAdditionalInfo != null)
            {
                b.AppendLine("AdditionalInfo: " + pAdditionalInfo);
            }
            if (pException.InnerException != null)
            {
                b.AppendLine("InnerException: " + pException.InnerException);
            }
            Write(b.ToString(), pEventLogEntryType);
        }

        public static void Write(string pMessage, EventLogEntryType pEventLogEntryType)
        {
            // A new EventLog is created and disposed for each entry; no instance is kept between
            // calls.
            using (var eventLog = new EventLog())
            {
                eventLog.Source = "SpaceObServer Web Access";
                eventLog.WriteEntry(pMessage, pEventLogEntryType);
            }
        }
    }
}
