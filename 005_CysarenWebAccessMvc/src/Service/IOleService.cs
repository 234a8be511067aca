using static Cysaren.WebAccessMvc.Helpers.InfoTypes;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Service
{
    /// <summary>
    /// Report and export operations on scan results, controlled by the display settings below.
    /// </summary>
    public interface IOleService
    {
        /// <summary>
        /// Detail column used as the value shown in charts and lists.
        /// </summary>
        Details ViewType { get; set; }
        /// <summary>
        /// Detail column used to sort the tree.
        /// </summary>
        Details SortTree { get; set; }
        AppModel.SizeUnit SizeUnit { get; set; }
        /// <summary>
        /// Number of decimal places used in formatted sizes.
        /// </summary>
        int Decimals { get; set; }

        //! Saves an image for the given path.
        /*!
          \param pOutputFile The file name to store in.
          \param pChartType The chart type to use.
          \param pPathId The id of the path to show the information for.
          \param pDateFrom First date to include into the report.
          \param pDateTo Last date to include into the report.
          */
        void GenerateImage(string pOutputFile, AppModel.ChartTypes pChartType, long pPathId, string pDateFrom = null, string pDateTo = null);

        //! Saves a detail list for the given path.
        /*!
          \param pOutputFile The file name to store in.
          \param pListType The list type to use.
          \param pFullPath The path to show the information for.
          */
        void ExportList(string pOutputFile, AppModel.ListTypes pListType, string pFullPath);

        //! Saves the scan tree for the given path.
        /*!
          \param pOutputFile The file name to store in.
          \param pFormat The export format to use.
          \param pDisplayPath The path to show the information for.
          \param pIncludeHeader Whether a header is written.
          \param pIncludeUnit Whether the size unit is written.
          \param pExportFilter The filter to apply to the export.
          */
        void ExportScanTree(string pOutputFile, string pFormat, string pDisplayPath, bool pIncludeHeader, bool pIncludeUnit, int pExportFilter = 0);
    }
}
