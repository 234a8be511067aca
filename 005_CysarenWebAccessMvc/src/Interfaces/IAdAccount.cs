/*
 * Extends the cookie identity with SID, display and NetBIOS names, an existence flag and account
 * type. It also declares a NetBIOS-name lookup from a Principal.
 */
using System.DirectoryServices.AccountManagement;

using Cysaren.WebAccessMvc.Classes;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IAdAccount : IAuthCookieData
    {
        string Sid { get; set; }

        string DisplayName { get; set; }

        string NetBiosName { get; set; }

        string NetBiosNameAndSamAccountName { get; }

        bool AccountExists { get; set; }

        AdHandler.AdAccountType AdAccountType { get; set; }

        string GetNetBiosNameByPrincipal(Principal pPrincipal);
    }
}
