/*
 * Describes one debug log archive, keeping the raw creation time for sorting and a current-culture
 * string for display.
 */
using System;
using System.Globalization;

namespace Cysaren.WebAccessMvc.Classes
{
    public class DebugLogZipFile
    {
        public string Filename { get; set; }
        public string Fullpath { get; set; }
        public string CreateDate => CreateDatePlain.ToString(CultureInfo.CurrentCulture);
        public DateTime CreateDatePlain { get; set; }
    }
}
