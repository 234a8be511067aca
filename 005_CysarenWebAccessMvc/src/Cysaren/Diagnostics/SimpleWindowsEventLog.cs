using System;
using System.Diagnostics;

namespace Cysaren.Diagnostics
{
    /// <summary>
    /// Writes an entry to the application event log under the product's name.
    /// </summary>
    public static class SimpleWindowsEventLog
    {
        public static void Write(string pMessage, EventLogEntryType pEntryType)
        {
            using (var lEventLog = new EventLog("Application"))
            {
                lEventLog.Source = CysarenUtilsCore.CoreObject.Product ?? AppDomain.CurrentDomain.FriendlyName;
                lEventLog.WriteEntry(pMessage, pEntryType);
            }
        }
    }
}
