using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Cysaren.WebAccessMvc.Interfaces;
using System.Xml.Serialization;
using System.Globalization;

namespace Cysaren.WebAccessMvc.Classes
{
    /// <summary>
    /// Base class for all active domain directory entries.
    /// </summary>
    public class AdAccount : AuthCookieData, IAdAccount
    {
        #region IAdAccount implementation
        /// <summary>
        /// Gets or sets the sid of the account.
        /// </summary>
        [XmlAttribute("sid")] public string Sid { get; set; }

        /// <summary>
        /// Determines if the account actually exists in the AD.
        /// </summary>
        public bool AccountExists { get; set; } = true;

        /// <summary>
        /// Gets or sets the DisplayName of the account.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the NetBiosName of the account.
        /// </summary>
        public string NetBiosName { get; set; }

        /// <summary>
        /// Gets the netbios name and the samaccountname of the account as a string.
        /// </summary>
        public string NetBiosNameAndSamAccountName
        {
            get
            {
                // An invariant format gives "NETBIOS\sam", e.g. "CORP\anna"; a null part is
                // printed as empty.
                return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", NetBiosName, SamAccountName);
            }
        }
        #endregion

        #region IAdAccount implementation
        /// <summary>
        /// Gets or sets the active directory account type of this <see cref="IAdAccount"/>.
        /// </summary>
        public AdHandler.AdAccountType AdAccountType { get; set; }
        #endregion

        #region ctor
        
        /// <summary>
        /// Constructs a new instace of type <see cref="AdAccount"/>
        /// </summary>
        /// <param name="pAccountType">The account type of the new instance.</param>
        protected AdAccount(AdHandler.AdAccountType pAccountType)
        {
            AdAccountType = pAccountType;
        }

        /// <summary>
        /// Parameterless constructor, needed for serialization; AdAccountType keeps its default
        /// value, User.
        /// </summary>
        public AdAccount()
        {
        }
        #endregion

        #region methods...
               /// <summary>
        /// Returns the NetBiosName of the given <see cref="Principal"/>.
        /// </summary>
        /// <param name="pPrincipal">The principal to get the NetBiosName from.</param>
        /// <returns>Returns the NetBiosName, or the machine name for a local principal.</returns>
        public string GetNetBiosNameByPrincipal(Principal pPrincipal)
        {
            string lNetBiosName = null;

            // Local principals have no distinguished name, so the machine name is used as their
            // NetBIOS name.
            if (pPrincipal.DistinguishedName == null) return AdHandler.ComputerName;

            string[] lSplitedUserDn = pPrincipal.DistinguishedName.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lSplitedUserDn.Length; i++)
            {
                // The first "DC=" component is taken, so "CN=Anna,OU=X,DC=corp,DC=local" gives
                // "corp", not the full domain.
                if (lSplitedUserDn[i].TrimStart().StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                {
                    // Index 1 is the value after '='; a component with nothing after '=' throws
                    // IndexOutOfRangeException.
                    lNetBiosName = lSplitedUserDn[i].Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries)[1];
                    break;
                }
            }

            return lNetBiosName;
        }
        #endregion
    }
}
