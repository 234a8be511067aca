using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Cysaren.ActiveDirectory;
using Cysaren.WebAccessMvc.Interfaces;
using Newtonsoft.Json.Linq;

namespace Cysaren.WebAccessMvc.Classes
{
    /// <summary>
    /// Represents a Active Directory group.
    /// </summary>
    public class AdGroup : AdAccount, IAdGroup
    {
        #region Construct
        /// <summary>
        /// Constructs a new instance of the type <see cref="AdGroup"/>.
        /// </summary>
        /// <param name="pGroupPrincipal">The <see cref="GroupPrincipal"/> to get the needed values from.</param>
        public AdGroup(Principal pGroupPrincipal) :base(AdHandler.AdAccountType.Group)
        {
            // Name is used rather than SamAccountName, so the stored account name is the group's
            // name attribute.
            SamAccountName = pGroupPrincipal.Name;
            // Sid must be set on the principal; a principal without one throws a
            // NullReferenceException here.
            Sid = pGroupPrincipal.Sid.Value;
            DisplayName = pGroupPrincipal.DisplayName;
            Domain = AdHandler.GetDomainByPrincipal(pGroupPrincipal);
            NetBiosName = GetNetBiosNameByPrincipal(pGroupPrincipal);
            // Groups found through a machine context are marked local, and this flag decides how
            // user groups are loaded.
            IsLocalAccount = (pGroupPrincipal.Context.ContextType == ContextType.Machine);
        }

        /// <summary>
        /// Constructs a new instance of the type <see cref="AdGroup"/>.
        /// </summary>
        /// <param name="pSamAccountName">The group's SamAccountName</param>
        /// <param name="pSid">The group's SID</param>
        /// <param name="pNetBiosName">The group's NetBiosName</param>
        /// <param name="pDomain">The group's domain</param>
        /// <param name="pIsLocalAccount">True if the group belongs to the local machine, otherwise false.</param>
        public AdGroup(string pSamAccountName, SecurityIdentifier pSid, string pNetBiosName, string pDomain, bool pIsLocalAccount) : base(AdHandler.AdAccountType.Group)
        {
            SamAccountName = pSamAccountName;
            // pSid must not be null; the value is stored in string form so SID comparisons are
            // plain string matches.
            Sid = pSid.Value;
            NetBiosName = pNetBiosName;
            Domain = pDomain;
            IsLocalAccount = pIsLocalAccount;
        }
        #endregion
    }
}
