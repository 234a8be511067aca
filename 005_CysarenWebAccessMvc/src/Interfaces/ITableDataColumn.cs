namespace Cysaren.WebAccessMvc.Interfaces
{
    /// <summary>
    /// One cell of a table row: an item value with its plain value.
    /// </summary>
    public interface ITableDataColumn : IItemData
    {
    }
}
