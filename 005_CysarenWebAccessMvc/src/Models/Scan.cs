/*
 * Describes a scan as a FolderDataBase item that has an index, a progress state and history
 * interval bounds held as strings.
 */
using System;
using System.Globalization;

namespace Cysaren.WebAccessMvc.Models
{
    public class Scan : FolderDataBase
    {
        public int Index { get; set; }

        public ScanState ScanState { get; set; }

        public string HistoryIntervalBegin { get; set; }

        public string HistoryIntervalEnd { get; set; }
    }

    public class ScanState
    {
        private string m_LastScanAge;

        public string LastScanAge
        {
            get { return m_LastScanAge; }
            set
            {
                // The setter stores the value wrapped in the localized LastScanXAgo format, so
                // reading returns the formatted text rather than what was assigned.
                m_LastScanAge = string.Format(CultureInfo.InvariantCulture, Resources.Site.LastScanXAgo, value);
            }
        }

        public string DisplayValue { get; set; }

        public int Progress { get; set; }
    }
}
