/*
 * Holds the account name, domain and a local-account flag, all settable.
 */
namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IAuthCookieData
    {
        string SamAccountName { get; set; }

        string Domain { get; set; }

        bool IsLocalAccount { get; set; }
    }
}
