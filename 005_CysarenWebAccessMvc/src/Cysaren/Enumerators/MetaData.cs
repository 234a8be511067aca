/*
 * Defines a COM-visible value type that pairs a Guid with an integer, exposed as two lowercase
 * auto-properties and compared only by the default struct equality.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Cysaren.Enumerators
{
    [Guid("114BF3E2-D54A-4924-8B22-564C67C1682B")]
    [ComVisible(true)]
    [SuppressMessage("Microsoft.Design", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "bad cost/use-ratio and we have no cases where we use equals for this struct.")]
    [SuppressMessage("Microsoft.Design", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Would be an possible breaking change on sos-side")]
    public struct MetaData
    {
        /// <summary>
        /// Renaming these lowercase properties changes the member names that COM clients see.
        /// </summary>
        public Guid fmtid { get; set; }

        public int pid { get; set; }
    }
}
