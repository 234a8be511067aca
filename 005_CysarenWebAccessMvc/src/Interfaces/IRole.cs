/*
 * Declares a role with id, name, description, a built-in admin flag and assigned PermissionsEnum
 * flags. It also exposes getter-only lists of its permissions and directory accounts.
 */
using System.Collections.Generic;

using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IRole
    {
        int Id { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        bool IsBuildInAdminRole { get; set; }

        PermissionsEnum AssignedPermissions { get; set; }

        IList<Permission> Permissions { get; }

        IList<AdAccount> AdAccounts { get; }
    }
}
