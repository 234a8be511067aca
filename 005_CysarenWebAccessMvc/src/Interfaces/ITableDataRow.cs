/*
 * Declares a table row with ids, selection and expansion state, a file type and getter-only
 * columns. SubRows holds further ITableDataRow instances, so rows can nest.
 */
using System.Collections.Generic;

using Cysaren.WebAccessMvc.Classes;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface ITableDataRow
    {
        long Id { get; set; }

        int RowId { get; set; }

        bool IsSelected { get; set; }

        string FileType { get; set; }

        bool HasSubRows { get; set; }

        bool IsSubRow { get; set; }

        IList<ITableDataRow> SubRows { get; }

        bool IsExpanded { get; set; }

        IList<TableDataColumn> Columns { get; }
    }
}
