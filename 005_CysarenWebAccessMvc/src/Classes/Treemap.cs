/*
 * Declares the bit flags for treemap display options inside a static holder class. Each member is
 * a distinct power of two, so options combine with | and are tested with &. No member stands for
 * zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.Runtime.InteropServices.ComTypes;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using Cysaren.WebAccessMvc.ErrorReporting;
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Helpers;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    public static class Treemap
    {
        [Flags]
        [SuppressMessage("Microsoft.Maintainability", "SA1300:ElementMustBeginWithUpperCaseLetter",
            Justification =
                "The enums must match with the enums in the SapceObServer and the enums are declared by the SpaceObserver first.")
        ]
        public enum TreeMapAdditionalOption
        {
            /// <summary>
            /// Values run from 0x1 to 0x4000, one bit each. For example, tmoShowExtensions |
            /// tmoColorizeExtensions is 0x4 | 0x8 = 0xC, and (value &amp; tmoShowLegend) != 0 tests
            /// bit 0x1000. Renumbering would break the match the suppression note requires.
            /// </summary>
            tmoShowExtensionGroups = 0x1,
            tmoColorizeExtensionGroups = 0x2,
            tmoShowExtensions = 0x4,
            tmoColorizeExtensions = 0x8,
            tmoShowSingleFiles = 0x10,
            tmoColorizeSingleFiles = 0x20,
            tmoShowLeafCaptions = 0x40,
            tmoShowNonLeafCaptions = 0x80,
            tmoHighlightCellBorders = 0x100,
            tmoCacheSingleFiles = 0x200,
            tmoExpandedElementsOnly = 0x400,
            tmoShowEmptySpaceOnDrive = 0x800,
            tmoShowLegend = 0x1000,
            tmoShowUsers = 0x2000,
            tmoColorizeUsers = 0x4000,
        }
    }
}
