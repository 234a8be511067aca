/*
 * Bundles three formatting settings, a SizeUnit, a decimal count and an IncludeUnit choice, into a
 * COM-visible struct with lowercase auto-properties and default struct equality.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Cysaren.Enumerators
{
    [Guid("57C50D93-5519-4CD8-8B05-7A4DF3403CBB")]
    [ComVisible(true)]
    [SuppressMessage("Microsoft.Design", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "bad cost/use-ratio and we have no cases where we use equals for this struct.")]
    [SuppressMessage("Microsoft.Design", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Would be an possible breaking change on sos-side")]   
    public struct SizeFormat
    {
        public SizeUnit sizeUnit { get; set; }


        /// <summary>
        /// No range is enforced here, so any int, negative ones included, is stored as given.
        /// </summary>
        public int decimals { get; set; }


        public IncludeUnit includeUnit { get; set; }
    }
}
