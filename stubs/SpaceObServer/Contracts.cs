// Stand-in for the scanning server (SpaceObServer): the OLE interfaces and the filter object its callers use.
using System.Runtime.InteropServices;

namespace SpaceObServer
{
    public interface IApplication
    {
        void ListExport(string pFile, string pListType, bool p1, bool p2, bool p3, bool p4);
        void ExcelExport(string pFile, string pSheet, bool pAll, bool pHeader, bool pUnit, bool p5, object p6);
        void PDFExport(string pFile, bool pAll, bool pHeader, bool pUnit, object p4);
    }

    [ComVisible(true)]
    [Guid("5C0B7A2E-3F7D-4C1B-9B8E-2B1E6A0F4D11")]
    public interface IHasErrorCode
    {
        int GetLastErrorCode();
        void ResetErrorCode();
    }

    /// <summary>The filter of the tree and the lists: owners and name patterns.</summary>
    public class Filter
    {
        public bool MatchAllFilters { get; set; }
        public string IncludeUserNamePattern { get; set; }
        public string IncludePattern { get; set; }
    }
}
