/*
 * Registers the SpaceObServer.exe that sits next to the running assembly by running it with
 * /regserver through FileService.CallExecutable. Two specific return codes trigger a retry loop
 * with pauses; any other non-zero code counts as failure at once. Progress and failures are
 * reported only to the event log through EventLogger, and RegisterOle returns normally either way.
 * RegisterSpaceObServerException only carries the logged failure message.
 */
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Service;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    [Serializable]
    public class RegisterSpaceObServerException : Exception
    {
        public RegisterSpaceObServerException()
        {
        }

        public RegisterSpaceObServerException(string message)
            : base(message)
        {
        }

        public RegisterSpaceObServerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected RegisterSpaceObServerException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Holds no state; each RegisterOle call runs the registration from scratch.
    /// </summary>
    public static class SpaceObServerWrapper
    {
        /// <summary>
        /// Registers the SpaceObServerWeb Access OLE application exe within the Windows Registry.
        /// </summary>
        public static void RegisterOle()
        {
            EventLogger.Write("Registration start", EventLogEntryType.Information);
            var executable = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SpaceObServer.exe");
            // Only these return codes lead to retries; a first result of 0, or of any other code,
            // skips the loop entirely.
            Int32[] retryReturnCodes = { 1, -1073741819 };
            var returnCode = FileService.CallExecutable(executable, @"/regserver");
            if (retryReturnCodes.Contains(returnCode))
            {
                EventLogger.Write(string.Format(CultureInfo.InvariantCulture, Resources.Setup.GetCannotRegisterSoS(), returnCode, executable) + " " + Resources.Setup.GetIWillTryAgain(), EventLogEntryType.Warning);

                // There are at most ten further attempts, each after a 500 ms pause, so at most
                // eleven calls. For example, results 1, 1, 0 end with returnCode 0 after two
                // pauses and no exception.
                int retryCount = 0;
                while (retryReturnCodes.Contains(returnCode) && retryCount < 10)
                {
                    // sleep a bit to let MSIEXEC cleanup files
                    Thread.Sleep(500);

                    returnCode = FileService.CallExecutable(executable, @"/regserver");
                    // A retry that returns a code outside retryReturnCodes, such as 2, also ends
                    // the loop through the while condition, after logging its warning.
                    if (returnCode == 0)
                    {
                        break;
                    }

                    EventLogger.Write(string.Format(CultureInfo.InvariantCulture, Resources.Setup.GetCannotRegisterSoS(), returnCode, executable) + " " + Resources.Setup.GetIWillTryAgain(), EventLogEntryType.Warning);
                    retryCount++;
                }
            }

            // The exception is thrown and caught right here only to log it with
            // EventLogger.WriteException; it never leaves RegisterOle.
            try
            {
                if (returnCode != 0)
                {
                    throw new RegisterSpaceObServerException(string.Format(CultureInfo.InvariantCulture, Resources.Setup.GetCannotRegisterSoS(), returnCode, executable));
                }
            }
            catch (RegisterSpaceObServerException ex)
            {
                EventLogger.WriteException(ex);
            }
        }
    }
}
