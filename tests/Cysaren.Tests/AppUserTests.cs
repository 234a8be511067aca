/*
 * Checks how AppUser resolves permissions through a fake wrapper, how a domain user is looked up
 * from an accounts file, and the licence rules: a login within 30 days and a licence count shared
 * by all instances. RolesBySid returns the roles mapped to each SID it is asked for and records
 * the list of SIDs. Every other wrapper member throws, so a call to one of them makes the test
 * fail. The domain test and the licence test change process-wide state and put it back in finally.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;
using Xunit;

namespace Cysaren.Tests
{
    public class AppUserTests
    {
        // Only the role lookup is used by AppUser; the wrapper is handed in by the session code.
        class RolesBySid : IFirebirdWrapper
        {
            /// <summary>
            /// Roles keyed by SID. A SID with no entry adds no roles.
            /// </summary>
            public readonly Dictionary<string, List<Role>> Roles = new Dictionary<string, List<Role>>();
            /// <summary>
            /// Holds only the list from the most recent lookup.
            /// </summary>
            public IList<string> AskedSids;

            public IList<Role> GetRolesByAdAccountSidList(IList<string> pSids)
            {
                // Kept so the test can check which SIDs, and in what order, AppUser asks for.
                AskedSids = pSids;
                var lResult = new List<Role>();
                foreach (string lSid in pSids)
                    if (Roles.ContainsKey(lSid))
                        lResult.AddRange(Roles[lSid]);
                return lResult;
            }

            public IList<Role> GetAllRoles => throw new NotSupportedException();
            public Role GetRoleByName(FirebirdWrapper.BuildInRoles pRoleName) => throw new NotSupportedException();
            public int InsertOrUpdateRole(IRole pRole) => throw new NotSupportedException();
            public void InsertOrUpdateAdAccount(IAdAccount pAdAccount) => throw new NotSupportedException();
            public void UpdateLastLoginBySids(IList<string> pSids, DateTime pDateTime) => throw new NotSupportedException();
            public Task<List<AdAccount>> GetAdAccountsRoleAssoc(int pRoleId) => throw new NotSupportedException();
            public void InsertOrUpdateRoleAdAccountsAssoc(IRole pRole) => throw new NotSupportedException();
            public void DeleteRoleByRoleId(int pId) => throw new NotSupportedException();
            public void DeleteAllRoleAdAccountAssocByRoleId(int pId) => throw new NotSupportedException();
        }

        /// <summary>
        /// anna with her own SID ending 1001 and one group, Storage, whose SID ends 1010.
        /// </summary>
        static AppUser UserInGroup()
        {
            var lAdUser = new AdUser { Sid = "S-1-5-21-1-2-3-1001", SamAccountName = "anna", Domain = "HOST" };
            lAdUser.Groups.Add(new AdGroup("Storage", new System.Security.Principal.SecurityIdentifier("S-1-5-21-1-2-3-1010"), "HOST", "HOST", true));
            return new AppUser(lAdUser);
        }

        [Fact]
        public void PermissionsAreTheUnionOfTheRolesOfTheUserAndItsGroups()
        {
            var lWrapper = new RolesBySid();
            lWrapper.Roles["S-1-5-21-1-2-3-1001"] = new List<Role> { new Role { Name = "Own", AssignedPermissions = PermissionsEnum.ShowTabUsers } };
            lWrapper.Roles["S-1-5-21-1-2-3-1010"] = new List<Role> { new Role { Name = "Group", AssignedPermissions = PermissionsEnum.StartScans } };
            AppUser lUser = UserInGroup();

            lUser.ResolvePermissions(lWrapper);

            // The user's own SID is asked first, then the group's.
            Assert.Equal(new[] { "S-1-5-21-1-2-3-1001", "S-1-5-21-1-2-3-1010" }, lWrapper.AskedSids);
            // Each role adds its flags to the user's permissions: ShowTabUsers from anna's own
            // role, StartScans from the group's role.
            Assert.Equal(PermissionsEnum.ShowTabUsers | PermissionsEnum.StartScans, lUser.Permissions);
            Assert.Equal(2, lUser.Roles.Count);
            // PermissionsChanged looks the roles up again. With the same roles it returns false.
            // Once the group's role is gone it returns true.
            Assert.False(lUser.PermissionsChanged(lWrapper));

            lWrapper.Roles.Remove("S-1-5-21-1-2-3-1010");
            Assert.True(lUser.PermissionsChanged(lWrapper));
        }

        [Fact]
        public void UserWithoutRolesHasNoPermissions()
        {
            AppUser lUser = UserInGroup();
            // With no roles found, Roles is empty and Permissions is None rather than null or
            // unset.
            lUser.ResolvePermissions(new RolesBySid());
            Assert.Empty(lUser.Roles);
            Assert.Equal(PermissionsEnum.None, lUser.Permissions);
        }

        // A domain user, looked up with its groups as Session/CreateNewOleService does: the NetBIOS name is the first
        // "DC=" part of the distinguished name, also when the user's own name holds the letters DC.
        [Fact]
        public async Task ADomainUserGetsItsDomainsNetBiosNameAndGroups()
        {
            TestEnvironment.Init();
            // A fresh folder holding the accounts file: the domain corp.example with user DCAdmin
            // in group Storage.
            string lFile = Path.Combine(TestEnvironment.NewFolder("domain"), "accounts.xml");
            File.WriteAllText(lFile, "<Accounts><Machine /><Domain name=\"corp.example\"><Group name=\"Storage\" sid=\"S-1-5-21-7-8-9-1010\" />"
                + "<User sAMAccountName=\"DCAdmin\" sid=\"S-1-5-21-7-8-9-1001\" groups=\"Storage\" /></Domain></Accounts>");
            // The previous value is restored in finally, including a missing value (null).
            string lBefore = Environment.GetEnvironmentVariable("CYSAREN_ACCOUNTS_FILE");
            Environment.SetEnvironmentVariable("CYSAREN_ACCOUNTS_FILE", lFile);
            try
            {
                AdUser lUser = await AdHandler.FindUserInAd("DCAdmin", IdentityType.SamAccountName, "corp.example", true);
                // Expects "corp", not a part taken from inside the name DCAdmin.
                Assert.Equal("corp", lUser.NetBiosName);
                Assert.Equal(new[] { "Storage" }, lUser.Groups.Select(g => g.SamAccountName));

                // Parallel sign-ins share the group cache, also while it is dropped after its interval.
                ADGroupCache.DefaultInstance.RequeryInterval = TimeSpan.Zero;
                // Each of the 20000 parallel calls must see exactly one group. With the interval
                // at zero, they run while entries are being dropped and read again.
                Parallel.For(0, 20000, i => Assert.Single(ADGroupCache.DefaultInstance.GetGroupsOfAdUser("DCAdmin@corp.example")));
            }
            finally
            {
                // Restored so that later tests use a 15-minute interval again.
                ADGroupCache.DefaultInstance.RequeryInterval = TimeSpan.FromMinutes(15);
                Environment.SetEnvironmentVariable("CYSAREN_ACCOUNTS_FILE", lBefore);
                // The machine's domain, read during the lookup, is kept for the process; the other tests run outside one.
                typeof(AdHandler).GetField("m_ComputerDomain", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public void ALoginWithinThirtyDaysConsumesALicense()
        {
            // 29 days ago counts and 31 days ago does not. A record without a timestamp keeps the
            // default DateTime and does not count.
            Assert.True(new RegisteredUser { Timestamp = DateTime.Now.AddDays(-29) }.ConsumesALicense());
            Assert.False(new RegisteredUser { Timestamp = DateTime.Now.AddDays(-31) }.ConsumesALicense());
            Assert.False(new RegisteredUser().ConsumesALicense());
        }

        [Fact]
        public void LicenseCountIsSharedByAllInstancesAndBufferedByTwoPercent()
        {
            // The count is shared across instances, so it is saved here and written back in
            // finally.
            int lBefore = new AppUser().LicenseCountPlain;
            try
            {
                // Set on one instance and read through others, which proves the value is shared.
                new AppUser { LicenseCountPlain = 250 };
                Assert.Equal(250, new AppUser().LicenseCountPlain);
                // 250 plus 2 % is 255.
                Assert.Equal(255, new AppUser().LicenseCountWithBuffer);
            }
            finally
            {
                new AppUser().LicenseCountPlain = lBefore;
            }
        }
    }
}
