using System;
using System.Reflection;
using System.Runtime.InteropServices;

using Cysaren.WebAccessMvc.Properties;

// -------------------------------------------------------------------------------------------------------------

// General Information about an assembly is controlled through the following set of attributes.
// Change these attribute value to modify the information associated with an assembly.

[assembly: AssemblyTitle(ThisAssembly.cName)]
[assembly: AssemblyDescription("Desktop based detail extractor for disk usage.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany    (ThisAssembly.cCompanyName)]
[assembly: AssemblyProduct    ("UsageAnalyzer v3.x")]
[assembly: AssemblyCopyright  (ThisAssembly.cCopyright)]
[assembly: AssemblyTrademark  ("")]
[assembly: AssemblyCulture    ("")]

[assembly: CLSCompliant(true)]
[assembly: ComVisible(false)]

// ----------------------------------------------------------

[assembly: AssemblyVersion("3.0.0.611")]
[assembly: AssemblyFileVersion("3.0.0.611")]

// ----------------------------------------------------------

namespace Cysaren.WebAccessMvc.Properties {
    /// <summary>
    /// Attribute arguments must be compile-time constants, so these are const fields rather than
    /// static readonly ones.
    /// </summary>
    internal static class ThisAssembly {
        internal const String    cName        = "WebAccessMvc";

        public const      String cCompanyName = "CYSAREN Software";
        public const      String cCopyright   = "© 1996-2025 by Example Vendor Ltd.";
    }
}
