/*
 * Captures a snapshot of a process for error reports: its start time and its private, working-set
 * and virtual memory in bytes. It also records the product name and type, the application and
 * kernel versions, the command line, and key/value pairs supplied by the caller. The populating
 * constructor fills every field once. The public setters, the parameterless constructor and
 * XmlIgnore on the derived megabyte values let the type round-trip through XML serialization.
 * ToString renders an aligned, readable block, and Equals compares every stored field, taking the
 * extra pairs in order.
 */
namespace Cysaren.WebAccessMvc.ErrorReporting {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    using ExtensionMethods;

    #region Class: ApplicationInformation

    /// <summary>Represents information about an application.</summary>
    public sealed class ApplicationInformation {
        #region Constructors and Destructors
        /// <summary>Constructor. Allocates a new instance of the <see cref="ApplicationInformation" /> class.</summary>
        public ApplicationInformation() {
        }

        /// <summary>
        /// Constructor. Allocates a new instance of the <see cref="ApplicationInformation"/> class and populates it 
        /// with the information contained in the specified <paramref name="pProcess"/>.
        /// </summary>
        public ApplicationInformation(Process pProcess, IDictionary<string, string> pAdditionalInformation) {
            // Both arguments are required and are checked before any field is filled.
            if (pProcess == null) {
                throw new ArgumentNullException("pProcess");
            }

            if (pAdditionalInformation == null) {
                throw new ArgumentNullException("pAdditionalInformation");
            }

            // Start time and memory come from pProcess, while the command line comes from
            // Environment and so always describes the running process, whatever process is passed
            // in.
            StartTime = pProcess.StartTime;
            ApplicationName = CysarenUtilsCore.CoreObject.Product;
            ProductType = CysarenUtilsCore.CoreObject.ProductType.ToString();
            ApplicationVersion = ErrorReport.VersionOfApplication.ToString();
            KernelVersion = ErrorReport.VersionOfKernel.ToString();
            CommandlineArguments = System.Environment.CommandLine;
            PrivateMemoryUsage = pProcess.PrivateMemorySize64;
            PhysicalMemoryUsage = pProcess.WorkingSet64;
            VirtualMemoryUsage = pProcess.VirtualMemorySize64;
            // Each dictionary entry becomes one pair, kept in the dictionary's enumeration order,
            // which later matters to Equals; an empty dictionary leaves the list empty.
            AdditionalInformation.AddRange(pAdditionalInformation.Select(x => new SerializableKeyValuePair<string, string>(x.Key, x.Value)));
        }
        #endregion

        /// <summary>
        /// Get-only and created at construction, so it is never null; each pair is written as an
        /// element named AdditionalInformation.
        /// </summary>
        [XmlArrayItem("AdditionalInformation")]
        public List<SerializableKeyValuePair<string, string>> AdditionalInformation { get; } = 
            new List<SerializableKeyValuePair<string, string>>();

        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public string CommandlineArguments { get; set; }
        public string KernelVersion { get; set; }
        /// <summary>
        /// Taken from the process working set, in bytes.
        /// </summary>
        public long PhysicalMemoryUsage { get; set; }

        /// <summary>
        /// Derived rather than stored, so it is kept out of XML; bytes are divided by 1024 twice in
        /// float, so 52,428,800 bytes gives 50.00 MB.
        /// </summary>
        [XmlIgnore]
        public double PhysicalMemoryUsageInMb => (PhysicalMemoryUsage / 1024f / 1024f);

        public long PrivateMemoryUsage { get; set; }

        [XmlIgnore]
        public double PrivateMemoryUsageInMb => (PrivateMemoryUsage / 1024f / 1024f);

        public string ProductType { get; set; }
        public DateTime StartTime { get; set; }
        public long VirtualMemoryUsage { get; set; }
        [XmlIgnore]
        public double VirtualMemoryUsageInMb => (VirtualMemoryUsage / 1024f / 1024f);

        #region Public Methods
        /// <summary>
        /// Determines whether this instance is equal to the specified <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="pOther">The <see cref="T:System.Object"/> to compare with this instance.</param>
        /// <returns>true if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, false.</returns>
        public override bool Equals(object pOther) {
            if (pOther == null) {
                return false;
            }

            if (ReferenceEquals(this, pOther)) {
                return true;
            }

            // An exact runtime type match is required before the cast, and the private overload
            // then compares the fields.
            if (pOther.GetType() != GetType()) {
                return false;
            }

            return this.Equals((ApplicationInformation)pOther);
        }

        /// <summary>Serves as the default hash function. </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>

        public override int GetHashCode() {
            // unchecked lets the multiply-by-397 and XOR chain wrap on overflow instead of
            // throwing; null strings contribute 0.
            unchecked {
                var hashCode = AdditionalInformation.Aggregate(0, (h, p) => (h * 397) ^ (p.Key + ": " + p.Value).GetHashCode());
                hashCode = (hashCode * 397) ^ (ApplicationName != null? ApplicationName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ApplicationVersion != null? ApplicationVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CommandlineArguments != null? CommandlineArguments.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (KernelVersion != null? KernelVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ PhysicalMemoryUsage.GetHashCode();
                hashCode = (hashCode * 397) ^ PrivateMemoryUsage.GetHashCode();
                hashCode = (hashCode * 397) ^ (ProductType != null? ProductType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ StartTime.GetHashCode();
                hashCode = (hashCode * 397) ^ VirtualMemoryUsage.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>Returns a string that represents the current object. </summary>
        /// <returns>A string that represents the current object.</returns><filterpriority>2</filterpriority>
        public override string ToString() {
            // Labels use a {0,-25} format item, which in .NET composite formatting left-aligns
            // them in a 25-character column so the values line up.
            var lStringBuilder = new StringBuilder();
            lStringBuilder.AppendLine("{0,-25}{1}".FormatString("Start time:", this.StartTime));
            lStringBuilder.AppendLine("{0,-25}{1}".FormatString("Product type:", this.ProductType));

            // The kernel version appears in parentheses after the application version only when it
            // is set; the populating constructor always sets it, so null arises only from the
            // parameterless constructor or deserialization.
            if (KernelVersion != null) {
                lStringBuilder.AppendLine("{0,-25}{1} ({2} {3}) ".FormatString(
                    "Application version:", 
                    this.ApplicationVersion,
                    "Kernel", 
                    this.KernelVersion));

            } else {
                lStringBuilder.AppendLine("{0,-25}{1}".FormatString("Application version:",
                    this.ApplicationVersion));
            }

            // The megabyte values print with two decimals, such as 50.00 MB.
            lStringBuilder.AppendLine(
                "{0,-25}{1:0.00} MB".FormatString("Private memory usage:", this.PrivateMemoryUsageInMb));
            lStringBuilder.AppendLine(
                "{0,-25}{1:0.00} MB".FormatString("Physical memory usage:", this.PhysicalMemoryUsageInMb));
            lStringBuilder.AppendLine(
                "{0,-25}{1:0.00} MB".FormatString("Virtual memory usage:", this.VirtualMemoryUsageInMb));
            lStringBuilder.AppendLine("{0,-25}{1}".FormatString("Commandline arguments:", 
                this.CommandlineArguments));

            // Extra pairs print as "key: value" lines, and a trailing blank line is added only
            // when there is at least one pair.
            if ( AdditionalInformation.Any()) {
                foreach (var entry in this.AdditionalInformation) {
                    lStringBuilder.AppendLine("{0,-25}{1}".FormatString(entry.Key+":", entry.Value));
                }

                lStringBuilder.AppendLine();
            }

            return lStringBuilder.ToString();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Pairs must match one for one at the same index, with ordinal, case-sensitive comparison
        /// of both key and value, so the same pairs in a different order count as unequal.
        /// </summary>
        private bool Equals(ApplicationInformation pOther) {
            if (this.AdditionalInformation.Count != pOther.AdditionalInformation.Count) {
                return false;
            }

            for (var i = 0; i < pOther.AdditionalInformation.Count; i++) {
                if (!this.AdditionalInformation[i].Key.Equals(pOther.AdditionalInformation[i].Key, StringComparison.Ordinal)) {
                    return false;
                }

                if (!this.AdditionalInformation[i].Value.Equals(pOther.AdditionalInformation[i].Value, StringComparison.Ordinal)) {
                    return false;
                }
            }

            // Strings compare by value through ==, and StartTime compares through DateTime.Equals,
            // which compares ticks.
            return (ApplicationName == pOther.ApplicationName) && (ApplicationVersion == pOther.ApplicationVersion) &&
                   (CommandlineArguments == pOther.CommandlineArguments) && (KernelVersion == pOther.KernelVersion) &&
                   (PhysicalMemoryUsage == pOther.PhysicalMemoryUsage) && (PrivateMemoryUsage == pOther.PrivateMemoryUsage) &&
                   (ProductType == pOther.ProductType) && StartTime.Equals(pOther.StartTime) &&
                   (VirtualMemoryUsage == pOther.VirtualMemoryUsage);
        }
        #endregion
    }
    #endregion
}
