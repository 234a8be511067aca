using System;
using System.Diagnostics;
using System.IO;
using Cysaren.ExtensionMethods;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Describes one assembly file by path, version and last write time, for listing in an error
    /// report.
    /// </summary>
    public class AssemblyInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInformation"/> class. Hides default constructor.
        /// </summary>
        private AssemblyInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInformation"/> class.
        /// </summary>
        /// <param name="pLocation">The path of the assembly file.</param>
        public AssemblyInformation(string pLocation)
        {
            // Rejects both null and the empty string, though the exception type names only null.
            if (string.IsNullOrEmpty(pLocation))
            {
                throw new ArgumentNullException("pLocation");
            }

            Location = pLocation;

            // A missing file is not an error: Location is kept and FileVersion and LastWriteTime
            // stay at their defaults.
            if (!File.Exists(pLocation))
            {
                return;
            }

            // Reads the version from the file's version resource; it may be null for files without
            // one.
            FileVersion = FileVersionInfo.GetVersionInfo(Location).FileVersion;
            LastWriteTime = File.GetLastWriteTime(Location);
        }

        /// <summary>
        /// Gets or sets the version of the file.
        /// </summary>
        /// <value>The file version.</value>
        public string FileVersion { get; set; }

        /// <summary>
        /// Gets or sets the last write time.
        /// </summary>
        /// <value>The last write time.</value>
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// Gets or sets the location of the assembly file.
        /// </summary>
        /// <value>The location.</value>
        public string Location { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // A version or a non-default write time means the file was read. Missing files keep
            // both unset and print the fallback text.
            if (!string.IsNullOrEmpty(FileVersion) || LastWriteTime != default)
            {
                return StringExtensions.FormatString("   {0}     ({1} / {2})", Location, FileVersion, LastWriteTime);
            }

            return StringExtensions.FormatString("   {0}     (Could not access file)", Location);
        }
    }
}
