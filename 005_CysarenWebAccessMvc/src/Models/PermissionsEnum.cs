/*
 * Five single-bit permission flags combinable with bitwise OR, plus None and All.
 */
using System;

namespace Cysaren.WebAccessMvc.Models
{
    [Flags]
    public enum PermissionsEnum
    {
        None = 0,
        HasAccessToAdminPage = 1 << 0,
        ShowAllData          = 1 << 1,
        ShowTabUsers         = 1 << 2,
        ShowTreeViewCheckBoxes = 1 << 3,
        StartScans             = 1 << 4,
        /// <summary>
        /// -1 &lt;&lt; 5 sets every bit except the low five (value -32); complementing it leaves
        /// 0b11111 = 31, the sum of 1, 2, 4, 8 and 16. A sixth flag at 1 &lt;&lt; 5 needs the shift
        /// raised to 6, or All will exclude it.
        /// </summary>
        All = ~(-1 << 5),
    }
}
