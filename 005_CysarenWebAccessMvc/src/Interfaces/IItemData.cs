/*
 * Pairs an InfoType with a value and a separate plain value, both untyped objects.
 */
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IItemData
    {
        InfoType InfoType { get; set; }

        object Value { get; set; }

        object PlainValue { get; set; }
    }
}
