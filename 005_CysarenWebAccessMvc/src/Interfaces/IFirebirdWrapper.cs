/*
 * Declares database operations for roles and directory accounts. These cover reading all roles,
 * finding a role by built-in name, inserting or updating roles, accounts and role-account links,
 * deleting by role id, and stamping last-login times for SIDs. Only GetAdAccountsRoleAssoc is
 * asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IFirebirdWrapper
    {
        IList<Role> GetAllRoles { get; }

        Role GetRoleByName(FirebirdWrapper.BuildInRoles pRoleName);

        int InsertOrUpdateRole(IRole pRole);
        void InsertOrUpdateAdAccount(IAdAccount pAdAccount);

        void UpdateLastLoginBySids(IList<string> pSids, System.DateTime pDateTime);

        Task<List<AdAccount>> GetAdAccountsRoleAssoc(int pRoleId);

        void InsertOrUpdateRoleAdAccountsAssoc(IRole pRole);
        void DeleteRoleByRoleId(int pId);
        void DeleteAllRoleAdAccountAssocByRoleId(int pId);

        IList<Role> GetRolesByAdAccountSidList(IList<string> pSids);
    }
}
