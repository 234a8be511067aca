/*
 * Extends a registered user with roles, PermissionsEnum flags and license counts.
 * ResolvePermissions and PermissionsChanged both take the database wrapper. CheckUsedLicenses
 * returns a Task that callers can await.
 */
using System.Collections.Generic;

using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IAppUser : IRegisteredUser
    {
        #region public properties

        IList<Role> Roles { get; }

        PermissionsEnum Permissions { get; }

        #endregion public properties

        void ResolvePermissions(IFirebirdWrapper pFirebirdWrapper);
        bool PermissionsChanged(IFirebirdWrapper pFirebirdWrapper);
        string AccountInfo { get; }
        int LicenseCountWithBuffer { get; }
        int LicenseCountPlain { get; set; }
        System.Threading.Tasks.Task CheckUsedLicenses();
    }
}
