/*
 * Collects a batch of rows, filled in place, plus an optional nullable NextToken.
 */
using System.Collections;
using System.Collections.Generic;

namespace Cysaren.WebAccessMvc.Classes
{
    public class TableIds
    {
        public IList<TableDataRow> TableDataRows { get; } = new List<TableDataRow>();

        public long? NextToken { get; set; }
    }
}
