/*
 * Makes sure the directory that holds the web access configuration file exists, creating it when
 * it is missing and logging an error event when no directory can be derived from the path.
 */
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Classes;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// The method reads no instance state.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "")]
        public void CreateFolderInProgramDataIfNotExist()
        {
            DebugLog.Log("FileHelper.CreateDirectoryInProgramDataIfNotExist CreateDirectoryIfNotExist");
            string directoryToCreate = Path.GetDirectoryName(AppModel.WebAccessConfigFilePath);
            if (!Directory.Exists(directoryToCreate))
            {
                // Path.GetDirectoryName returns null for a root or null path, and
                // Directory.Exists(null) is false, so that case reaches here; it is logged rather
                // than thrown.
                if (directoryToCreate != null)
                {
                    // CreateDirectory also creates any missing parent directories.
                    Directory.CreateDirectory(directoryToCreate);
                }
                else
                {
                    EventLogger.WriteException(
                        new CreateFolderException(
                            string.Format(CultureInfo.InvariantCulture, 
                                "Cannot create the folder: {0}", 
                                AppModel.WebAccessConfigFilePath)), 
                        null,
                        EventLogEntryType.Error);
                }
            }
        }
    }
}
