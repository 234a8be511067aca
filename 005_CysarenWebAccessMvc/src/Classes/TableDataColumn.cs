/*
 * Adds no members; it inherits ItemData's values and implements ITableDataColumn.
 */
using Cysaren.WebAccessMvc.Interfaces;

namespace Cysaren.WebAccessMvc.Classes
{
    public class TableDataColumn : ItemData, ITableDataColumn
    {
    }
}
