/*
 * Holds an InfoType tag with two untyped values, Value and PlainValue.
 */
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    public class ItemData : IItemData
    {
        public InfoType InfoType { get; set; }
        public object Value { get; set; }
        public object PlainValue { get; set; }
    }
}
