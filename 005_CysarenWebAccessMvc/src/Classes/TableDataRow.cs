/*
 * Holds one table row: ids, display flags, its column cells and nested sub-rows.
 */
using System.Collections.Generic;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    public class TableDataRow : ITableDataRow
    {
        public long Id { get; set; }

        public int RowId { get; set; }

        /// <summary>
        /// These lists are getter-only and created with the row, so they are never null and are
        /// filled in place rather than replaced.
        /// </summary>
        public IList<ITableDataRow> SubRows { get; } = new List<ITableDataRow>();

        public IList<TableDataColumn> Columns { get; } = new List<TableDataColumn>();
        public bool IsSelected { get; set; }
        public string FileType { get; set; }
        public bool HasSubRows { get; set; }
        public bool IsSubRow { get; set; }

        public bool IsExpanded { get; set; }
    }
}
