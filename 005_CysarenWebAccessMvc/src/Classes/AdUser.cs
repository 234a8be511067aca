using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using System.Xml.Serialization;
using Cysaren.ActiveDirectory;
using Cysaren.WebAccessMvc.Interfaces;
using System;
using System.Security;
using System.Globalization;

namespace Cysaren.WebAccessMvc.Classes
{
    /// <summary>
    /// Represents a Active Directory user.
    /// </summary>
    public class AdUser : AdAccount, IAdUser
    {
        #region IAdUser implementation
        /// <summary>
        /// Gets a list of all groups this user is assigned.
        /// </summary>
        [XmlIgnore] public IList<IAdGroup> Groups { get { return this.m_Groups; } }

        /// <summary>
        /// Created empty, so Groups is never null even when groups are not appended.
        /// </summary>
        private List<IAdGroup> m_Groups = new List<IAdGroup>();
        #endregion

        #region Construct
        /// <summary>
        /// Constructs a new instance of the type <see cref="AdUser"/>
        /// </summary>
        /// <param name="pUserPrincipal">The <see cref="UserPrincipal"/> to get the needed values from.</param>
        /// <param name="pAppendGroups">Defines if the <see cref="IAdUser.Groups"/> of the user should be appended.</param>
        public AdUser(Principal pUserPrincipal, bool pAppendGroups) : base(AdHandler.AdAccountType.User)
        {
            SamAccountName = pUserPrincipal.SamAccountName;
            Sid = pUserPrincipal.Sid.Value;
            DisplayName = pUserPrincipal.DisplayName;
            Domain = AdHandler.GetDomainByPrincipal(pUserPrincipal); // determine the netbiosname by the domain this user was actually found in (necessary for trusted domains)
            // IsLocalAccount must be set before AppendGroups runs, because it selects which group
            // source is used.
            IsLocalAccount = (pUserPrincipal.ContextType == ContextType.Machine);
            NetBiosName = GetNetBiosNameByPrincipal(pUserPrincipal);

            if (pAppendGroups)
            {
                AppendGroups(pUserPrincipal);
            }
        }

        private void AppendGroups(Principal pUserPrincipal)
        {
            DebugLog.Log("Start AdUser GetGroupsOfAdUser");
            DebugLog.Log("AdUser: " + pUserPrincipal.SamAccountName);

            if (IsLocalAccount)
            {
                foreach (IAdGroup lGroupImpl in AdHandler.GetGroupsByMachineUser(pUserPrincipal))
                {
                    Groups.Add(lGroupImpl);
                }
            }
            else
            {
                // The UPN is used only when it ends with the context name, which keeps the query
                // in the domain where the user was found.
                string lUpn = pUserPrincipal.UserPrincipalName;
                // some users don't have a userprincipal name I assume they were created through an import and didn't receive a userprincipal name
                if (lUpn == null || !lUpn.EndsWith(pUserPrincipal.Context.Name))
                {
                    DebugLog.Log("UserPrincipalName is null. Using fallback.");
                    lUpn = pUserPrincipal.SamAccountName + "@" + pUserPrincipal.Context.Name;
                }

                DebugLog.Log("Start AdUser GetGroupsOfAdUser");

                List<ADGroup> lAdGroups;
                try
                {
                    // Domain group lookup goes through the shared cache instance, keyed by UPN.
                    lAdGroups = ADGroupCache.DefaultInstance.GetGroupsOfAdUser(lUpn);
                }
                catch (SecurityException ex)
                {
                    EventLogger.WriteException(ex, null, System.Diagnostics.EventLogEntryType.Error);
                    string lClientMessage = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}", Resources.Site.CannotQueryGroupsFromActiveDirectory, Resources.Site.Blank, Resources.Site.PleaseContactAdmin, Resources.Site.Blank, Resources.Site.FindPostInKnowledgebaseToSolveTheProblem);

                    // The user-facing text goes into Data["UserMessage"], and the original
                    // exception is kept as the inner exception.
                    SecurityException exNew = new SecurityException(lClientMessage, ex) { Data = { { "UserMessage", lClientMessage } } };
                    throw exNew;
                }

                foreach (IAdGroup lGroupImpl in AdHandler.ParseCysarenUtilsAdGroupsToWebAccessAdGroups(lAdGroups))
                {
                    Groups.Add(lGroupImpl);
                }

                DebugLog.Log("End AdUser GetGroupsOfAdUser");
            }
        }

        /// <summary>
        /// Needed by XmlSerializer; the instance starts with no groups and the default account
        /// type.
        /// </summary>
        public AdUser()
        {
            // default ctor for xml serialization
        }
        #endregion
    }
}
