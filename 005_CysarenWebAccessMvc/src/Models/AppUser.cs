using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Interfaces;

namespace Cysaren.WebAccessMvc.Models
{
    /// <summary>
    /// The signed-in user of a session: the account with its groups, the roles assigned to them and the permissions
    /// those roles grant. The licence count is the same for every instance.
    /// </summary>
    [Serializable]
    public class AppUser : RegisteredUser, IAppUser
    {
        private static int m_LicenseCountPlain;
        private List<Role> m_Roles = new List<Role>();

        public AppUser()
        {
        }

        public AppUser(IAdUser pAdUser)
            : base(pAdUser, DateTime.Now)
        {
        }

        public IList<Role> Roles => m_Roles;

        /// <summary>All permissions granted by any of the user's roles.</summary>
        public PermissionsEnum Permissions => PermissionsOf(m_Roles);

        public string AccountInfo
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} ({1}) - {2}", DisplayName ?? SamAccountName, NetBiosNameAndSamAccountName, string.Join(", ", m_Roles.Select(r => r.Name)));
            }
        }

        /// <summary>The number of licences, shared by all instances.</summary>
        public int LicenseCountPlain
        {
            get { return m_LicenseCountPlain; }
            set { m_LicenseCountPlain = value; }
        }

        public int LicenseCountWithBuffer => (int)(LicenseCountPlain * Constants.LicenseBuffer);

        private IList<string> Sids => new[] { Sid }.Concat(Groups.Select(g => g.Sid)).ToList();

        private static PermissionsEnum PermissionsOf(IEnumerable<Role> pRoles)
        {
            return pRoles.Aggregate(PermissionsEnum.None, (lPermissions, lRole) => lPermissions | lRole.AssignedPermissions);
        }

        /// <summary>Loads the roles assigned to the user's own or any of its groups' SIDs.</summary>
        public void ResolvePermissions(IFirebirdWrapper pFirebirdWrapper)
        {
            m_Roles = pFirebirdWrapper.GetRolesByAdAccountSidList(Sids).ToList();
        }

        /// <summary>Re-reads the roles; true when they grant other permissions than the ones the session holds.</summary>
        public bool PermissionsChanged(IFirebirdWrapper pFirebirdWrapper)
        {
            return PermissionsOf(pFirebirdWrapper.GetRolesByAdAccountSidList(Sids)) != Permissions;
        }

        /// <summary>The number of accounts that consume a licence (a login within the last 30 days).</summary>
        public static async Task<int> CountUsedLicenses()
        {
            return (await new FirebirdWrapper().UsedLicenses().ConfigureAwait(false)).Count;
        }

        /// <summary>Whether every licence, buffer included, is taken.</summary>
        public async Task<bool> LicenseLimitReached()
        {
            return await CountUsedLicenses().ConfigureAwait(false) >= LicenseCountWithBuffer;
        }

        /// <summary>Writes a warning to the event log when more licences are in use than there are.</summary>
        public async Task CheckUsedLicenses()
        {
            int lUsed = await CountUsedLicenses().ConfigureAwait(false);
            if (lUsed > LicenseCountWithBuffer)
            {
                EventLogger.Write(string.Format(CultureInfo.InvariantCulture, "{0} licenses are in use, but there are only {1}.", lUsed, LicenseCountPlain), EventLogEntryType.Warning);
            }
        }
    }
}
