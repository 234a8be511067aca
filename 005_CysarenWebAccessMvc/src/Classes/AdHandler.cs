using System;
using System.CodeDom;
using Cysaren.WebAccessMvc.Interfaces;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.Security.Principal;
using System.Diagnostics;
using Cysaren.ActiveDirectory;
using System.DirectoryServices.ActiveDirectory;
using System.Threading.Tasks;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Security;
using Newtonsoft.Json.Serialization;
using System.Collections.Concurrent;

namespace Cysaren.WebAccessMvc.Classes
{
    /// <summary>
    /// Class <see cref="AdHandler"/> provides some functions to handle the active directory.
    /// All these functions are static, so there is no need to create an instance of this class.
    /// </summary>
    public static class AdHandler
    {
        #region AdAccountType...
        /// <summary>
        /// Enum <see cref="AdAccountType"/> lists all account types that are supported by this application.
        /// </summary>
        public enum AdAccountType
        {
            /// <summary>
            /// Account type user
            /// </summary>
            User,
            /// <summary>
            /// Account type group
            /// </summary>
            Group
        }
        #endregion

        #region fields...
        private static string m_ComputerName;

        private static string m_ComputerDomain;
        #endregion

        /// <summary>
        /// This function returns the samaccountname of a given login string (login pattern of type username@domain or domain\username)
        /// </summary>
        public static string GetSamAccountNameFromLogin(string pLogin)
        {
            if (pLogin.Contains('@')){
                string[] lSplitedLoginName = pLogin.Split('@');
                // Split always returns at least one element, so this guard only catches a string
                // that yields no second part.
                if (lSplitedLoginName.Length <= 1)
                {
                    return pLogin;
                }
                return lSplitedLoginName[0];
            }
            else{
                string[] lSplitedLoginName = pLogin.Split('\\');
                if (lSplitedLoginName.Length <= 1)
                {
                    return pLogin;
                }
                // Only the element after the first backslash is used, so "A\B\C" gives "B".
                return lSplitedLoginName[1];
            }
        }

        /// <summary>
        /// This function returns the domain of a given login string (login pattern of type username@domain or domain\username)
        /// </summary>
        public static string GetDomainFromLogin(string pLogin)
        {
            // Null here means no domain was found in the login, which triggers the fallback chain
            // below.
            string lDomain = null;
            if (pLogin.Contains('@')){
                string[] lSplitedLoginName = pLogin.Split('@');
                // An empty part after '@' (e.g. "anna@") counts as no domain, so the fallback
                // applies instead of returning "".
                if (lSplitedLoginName.Length > 1 && lSplitedLoginName[1].Length > 0)
                {
                    lDomain = lSplitedLoginName[1];
                }
            }
            else{
                string[] lSplitedLoginName = pLogin.Split('\\');
                // "\anna" has an empty first part and falls through to the machine or computer
                // domain fallback.
                if (lSplitedLoginName.Length > 1 && lSplitedLoginName[0].Length > 0)
                {
                    lDomain = lSplitedLoginName[0];
                    if (lDomain == ".")
                    {
                        // '.' is allowed in login to identify a local account
                        // so return the machine name
                        return ComputerName;
                    }
                }
            }
            
            // Fallback order: the computer's domain if it is joined to one, otherwise the machine
            // name, so the result is never null.
            if (lDomain == null)
            {
                // ComputerIsInDomain queries the directory on every call rather than caching.
                if (ComputerIsInDomain)
                {
                    lDomain = ComputerDomain;
                }
                // ComputerDomain stays null when the domain lookup failed, so this second check is
                // needed even after the domain branch.
                if (lDomain == null)
                {
                    // not a domain user
                    lDomain = ComputerName;
                }
            }
            return lDomain;
        }

        /// <summary>
        /// The function <see cref="ParseCysarenUtilsAdGroupsToWebAccessAdGroups"/> converts a <see cref="AdGroup"/> of the type <see cref="Cysaren.ActiveDirectory.ADGroup"/> to the type <see cref="IAdGroup"/>.
        /// </summary>
        /// <param name="pGroups">Group list object from the <see cref="Cysaren.ActiveDirectory"/> namespace.</param>
        /// <returns>Returns a object of the type <see cref="IList{IAdGroup}"/>.</returns>
        public static IList<IAdGroup> ParseCysarenUtilsAdGroupsToWebAccessAdGroups(IList<ADGroup> pGroups)
        {
            List<IAdGroup> lOutGroups = new List<IAdGroup>();
            foreach (ADGroup lGroup in pGroups)
            {
                // The NetBIOS name is left empty and the group is marked as non-local; lGroup.SID
                // must be a valid SID string or the SecurityIdentifier constructor throws.
                lOutGroups.Add(new AdGroup(lGroup.SamAccountName, new System.Security.Principal.SecurityIdentifier(lGroup.SID), string.Empty, lGroup.Domain, false));
            }

            return lOutGroups;
        }


        #region GetUserGroups...
        /// <summary>
        /// Returns all the groups that are assigned to a <see cref="AdUser"/>.
        /// </summary>
        /// <param name="pUserPrincipal">The active directory entry of type <see cref="UserPrincipal"/>.</param>
        /// <returns>Returns a list of all assigned <see cref="AdGroup"/>.</returns>
        internal static List<IAdGroup> GetGroupsByMachineUser(Principal pUserPrincipal)
        {
            List<IAdGroup> lGroupList = new List<IAdGroup>();
            // GetGroups returns the groups the principal is a direct member of, as seen from the
            // principal's own context.
            PrincipalSearchResult<Principal> lPrincipalCollection = pUserPrincipal.GetGroups();

            foreach (Principal lPrincipal in lPrincipalCollection)
            {
                lGroupList.Add(new AdGroup(lPrincipal));
            }
            return lGroupList;
        }
        #endregion

        /// <summary>
        /// The function <see cref="UserIsMemberOfGroup"/> checks if a <see cref="IAdUser"/> is a member of a group with the given SID.
        /// </summary>
        /// <param name="pSidOfGroup">The SID of the group to check.</param>
        /// <param name="pAdUser">The <see cref="IAdUser"/> to check.</param>
        /// <returns>Returns true if the <see cref="IAdUser"/> is a member of the group, otherwise false.</returns>
        public static bool UserIsMemberOfGroup(string pSidOfGroup, IAdUser pAdUser)
        {
            // A user with no loaded groups (e.g. built with appendGroups false) is never reported
            // as a member.
            if (pAdUser.Groups.Any() && !string.IsNullOrEmpty(pSidOfGroup))
            {
                foreach (IAdGroup lAdGroup in pAdUser.Groups)
                {
                    // SIDs are compared as exact, case-sensitive strings; both sides must use the
                    // same SDDL form, such as "S-1-5-...".
                    if (lAdGroup.Sid == pSidOfGroup)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region FindUserInAd...

        /// <summary>
        /// The function <see cref="FindUserInAd"/> tries to find a <see cref="AdUser"/> in the domain <see cref="pDomain"/>.
        /// </summary>
        /// <param name="pSearchString">The string to search for.</param>
        /// <param name="pIdentityType">The attribute with that the user should be searched.</param>
        /// <param name="pDomain">The domain to search in.</param>
        /// <param name="pAppendGroups">Defines if you want to append all <see cref="AdGroup"/>, that are assigned to the user.</param>
        /// <exception cref="InvalidArgumentException">Is thrown if one of the required arguments is <see cref="null"/> or empty.</exception>
        /// <returns>Returns a <see cref="AdUser"/> object if a user is found, otherwise <see cref="null"/>.</returns>
        public static async Task<AdUser> FindUserInAd(string pSearchString, IdentityType pIdentityType, string pDomain, bool pAppendGroups = false)
        {
            // The directory calls block, so they run on the thread pool; ConfigureAwait(false)
            // avoids resuming on the ASP.NET request context.
            return await Task.Run(() =>
            {
                DebugLog.Log("Start AdHandler.FindUserInAd");
                DebugLog.Log("Searchstring: " + pSearchString);
                DebugLog.Log(String.Format("IdentityType: {0}", pIdentityType));
                DebugLog.Log("Domain: " + pDomain);
                DebugLog.Log("Domain of current Machine: " + ComputerDomain);
                DebugLog.Log(String.Format("AppendGroups: {0}", pAppendGroups));

                //Init
                AdUser lUser = null;

                //Gurad
                if (string.IsNullOrEmpty(pSearchString) || string.IsNullOrEmpty(pDomain))
                {
                    // This throws inside the task, so callers see it when they await the task, not
                    // at call time.
                    throw new InvalidArgumentException(Resources.Site.MissingArgumentsToFindAUserInTheActiveDirectory);
                }

                //Try to findUser
                try
                {
                    // Each call opens and disposes its own domain context; nothing is shared
                    // between lookups.
                    using (PrincipalContext lContext = new PrincipalContext(ContextType.Domain, pDomain))
                    {
                        // FindByIdentity returns null when nothing matches, and throws
                        // MultipleMatchesException when more than one principal matches.
                        using (UserPrincipal lUserPrincipal = UserPrincipal.FindByIdentity(lContext, pIdentityType, pSearchString))
                        {
                            if (lUserPrincipal != null)
                            {
                                //lUserPrincipal holds the informations about a AD user
                                lUser = new AdUser(lUserPrincipal, pAppendGroups);
                            }
                        }
                    }

                }
                catch (Exception ex) when (ex is PrincipalServerDownException || ex is COMException)
                {
                    EventLogger.WriteException(ex, null, EventLogEntryType.Error);
                    DebugLog.Log(ex.ToString());
                    // Only server-down and COM failures are swallowed as "not found"; any other
                    // exception reaches the caller.
                    lUser = null; // allow to continue even if the target user's domain can't be reached (for example SID history)
                }

                DebugLog.Log("End AdHandler.FindUserInAd");
                return lUser;
            }
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Searches all users, that match with the search parameters in Active Directory. 
        /// Catch exceptions, that are thrown if the domain is not reachable. 
        /// </summary>
        /// <param name="pSamAccountName">SamAccountName; 
        /// need to be given otherwise all user in this context will be returned 
        /// (*user* returns all users that have the string user in it)</param>
        /// <param name="pContextType">PrincipalContext, Machine or DomainContext</param>
        /// <param name="pDomain">Needed if using Domain context</param>
        /// <param name="pAppendGroups">Defines if the groups of each found user should be appended.</param>
        /// <returns>Returns a <see cref="List{IUser}"/>.</returns>
        public static List<IAdUser> FindUsers(string pSamAccountName, ContextType pContextType, string pDomain, bool pAppendGroups)
        {
            List<IAdUser> lFoundUsers = new List<IAdUser>();
            // A machine context ignores pDomain, and an empty domain lets the library pick the
            // current domain.
            using (PrincipalContext lPrincipalContext =
                string.IsNullOrWhiteSpace(pDomain) || pContextType == ContextType.Machine
                    ? new PrincipalContext(pContextType)
                    : new PrincipalContext(pContextType, pDomain))
            {
                using (UserPrincipal lSearchUserPrincipal = new UserPrincipal(lPrincipalContext))
                {
                    // SamAccountName is used as a query-by-example filter, so wildcards such as
                    // "*abc*" match substrings; a null filter matches every user in the context.
                    lSearchUserPrincipal.SamAccountName = pSamAccountName;

                    using (PrincipalSearcher lSearcher = new PrincipalSearcher(lSearchUserPrincipal))
                    {
                        // Each result is copied into an AdUser, then disposed with the result
                        // collection.
                        using (PrincipalSearchResult<Principal> lResults = lSearcher.FindAll())
                        foreach (Principal lFoundPrincipal in lResults)
                        using (lFoundPrincipal)
                        {
                            // Passing true queries every user's groups, which costs one extra
                            // lookup per result.
                            AdUser lAdUser = new AdUser(lFoundPrincipal, pAppendGroups);
                            lFoundUsers.Add(lAdUser);
                        }
                    }
                }
            }
            return lFoundUsers;
        }
        #endregion

        #region FindUserOnLocalMachine...
        /// <summary>
        /// Finds a user in the <see cref="ContextType.Machine"/> domain.
        /// </summary>
        /// <param name="pSearchString">The string to search for.</param>
        /// <param name="pIdentityType">The type of the identification <see cref="IdentityType"/>.</param>
        /// <param name="pAttachGroups">Defines if the groups that are assigned to the user, should be attached.</param>
        /// <returns>Returns a object of the type <see cref="AdUser"/>, if a user is found, otherwise <see cref="null"/>.</returns>
        /// <exception cref="InvalidArgumentException">Is thrown if one of the required arguments is <see cref="string.Empty"/> or <see cref="null"/>.</exception>
        public static async Task<AdUser> FindUserOnLocalMachine(string pSearchString, IdentityType pIdentityType, bool pAttachGroups = false)
        {
            return await Task.Run(() =>
            {
                DebugLog.Log("Start AdHandler.FindUserOnLocalMachine");

                // Only the search string is required, because the machine context needs no domain.
                if (string.IsNullOrEmpty(pSearchString))
                {
                    throw new InvalidArgumentException(Resources.Site.MissingArgumentsToFindAUserInTheActiveDirectory);
                }

                AdUser lUser = null;

                // No exceptions are caught here, unlike the domain lookup, so failures reach the
                // caller.
                using (PrincipalContext lPrincipalContext = new PrincipalContext(ContextType.Machine))
                {
                    DebugLog.Log("Start AdHandler.FindUserOnLocalMachine UserPrincipal.FindByIdentity");
                    using (UserPrincipal lUserPrincipal = UserPrincipal.FindByIdentity(lPrincipalContext, pIdentityType, pSearchString))
                    {
                        if (lUserPrincipal != null)
                        {
                            DebugLog.Log("End AdHandler.FindUserOnLocalMachine");
                            lUser = new AdUser(lUserPrincipal, pAttachGroups);
                        }
                    }
                    DebugLog.Log("End AdHandler.FindUserOnLocalMachine UserPrincipal.FindByIdentity");
                }
                return lUser;
            }
            ).ConfigureAwait(false); ;
        }
        #endregion

        #region FindGroupInAd...
        /// <summary>
        /// Finds a <see cref="AdGroup"/> in the Active Directory with domain <see cref="pDomain"/>.
        /// </summary>
        /// <param name="pSearchString">The string to search for.</param>
        /// <param name="pIdentityType">The type of the identification <see cref="IdentityType"/>.</param>
        /// <param name="pDomain">The domain to search in.</param>
        /// <returns>Returns a object of the type <see cref="AdGroup"/>, if a group is found, otherwise <see cref="null"/>.</returns>
        public static async Task<AdGroup> FindGroupInAd(string pSearchString, IdentityType pIdentityType, string pDomain)
        {
            // Same pattern as FindUserInAd: the blocking lookup runs on the thread pool, and the
            // guard's exception surfaces on await.
            return await Task.Run(() =>
            {
                //Guard
                if (string.IsNullOrEmpty(pSearchString) || string.IsNullOrEmpty(pDomain))
                {
                    throw new InvalidArgumentException(Resources.Site.MissingArgumentsToFindAGroupInTheActiveDirectory);
                }

                AdGroup lGroup;
                try
                {
                    using (PrincipalContext lContext = new PrincipalContext(ContextType.Domain, pDomain))
                    {
                        using (GroupPrincipal lGroupPrincipal = GroupPrincipal.FindByIdentity(lContext, pIdentityType, pSearchString))
                        {
                            if (lGroupPrincipal != null)
                            {
                                //lGroupPrincipal holds the informations about the AD group
                                lGroup = new AdGroup(lGroupPrincipal);
                            }
                            else
                            {
                                // Returning from inside the using blocks still disposes the
                                // principal and the context.
                                return null;
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is PrincipalServerDownException || ex is COMException)
                {
                    EventLogger.WriteException(ex, null, EventLogEntryType.Error);
                    // Server-down and COM errors are turned into a null result, matching
                    // FindUserInAd.
                    lGroup = null; // allow to continue even if the target group's domain can't be reached (for example SID history)
                }
                return lGroup;
            }
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Searches all groups, that match with the search parameters in Active Directory.
        /// Catch exceptions, that are thrown if the domain is not reachable.
        /// </summary>
        /// <param name="pSearchString">SamAccountName; need to be given otherwise all user in this context will be returned.
        /// (*user* returns all users that have the string user in it)
        /// </param>
        /// <param name="pContextType">PrincipalContext, Machine or DomainContext</param>
        /// <param name="pDomain">Needed if using Domain context</param>
        /// <returns>Returns a <see cref="List{IAdGroup}"/>.</returns>
        public static List<IAdGroup> FindGroups(string pSearchString, ContextType pContextType, string pDomain)
        {
            List<IAdGroup> lFoundGroups = new List<IAdGroup>();
            // Same context choice as FindUsers: a machine context or an empty domain ignores
            // pDomain.
            using (PrincipalContext lPrincipalContext = string.IsNullOrWhiteSpace(pDomain) || pContextType == ContextType.Machine
                    ? new PrincipalContext(pContextType)
                    : new PrincipalContext(pContextType, pDomain))
            {
                using (GroupPrincipal lSearchGroupPrincipal = new GroupPrincipal(lPrincipalContext))
                {
                    // SamAccountName acts as a wildcard filter here too; a null filter returns
                    // every group in the context.
                    lSearchGroupPrincipal.SamAccountName = pSearchString;

                    using (PrincipalSearcher lSearcher = new PrincipalSearcher(lSearchGroupPrincipal))
                    {
                        using (PrincipalSearchResult<Principal> lResults = lSearcher.FindAll())
                        foreach (Principal lFoundPrincipal in lResults)
                        using (lFoundPrincipal)
                        {
                            AdGroup lAdGroup = new AdGroup(lFoundPrincipal);
                            lFoundGroups.Add(lAdGroup);
                        }
                    }
                }
            }
            return lFoundGroups;
        }

        /// <summary>
        /// Finds a <see cref="AdGroup"/> on the local machine.
        /// </summary>
        /// <param name="pSearchString">The sAMAccountName of the group to search for.</param>
        /// <param name="pIdentityType">The type of the identification <see cref="IdentityType"/>.</param>
        /// <returns>Returns a object of the type <see cref="AdGroup"/>, if a group is found, otherwise <see cref="null"/>.</returns>
        public static async Task<AdGroup> FindGroupOnLocalComputer(string pSearchString, IdentityType pIdentityType)
        {
            return await Task.Run(() =>
            {

                //Guard
                if (string.IsNullOrEmpty(pSearchString))
                {
                    throw new InvalidArgumentException(Resources.Site.MissingArgumentsToFindAGroupInTheActiveDirectory);
                }

                AdGroup lGroup = null;
                try
                {
                    // The machine name is passed explicitly, so the lookup targets this server's
                    // local accounts.
                    using (PrincipalContext lContext = new PrincipalContext(ContextType.Machine, Environment.MachineName))
                    {
                        using (GroupPrincipal lGroupPrincipal = GroupPrincipal.FindByIdentity(lContext, pIdentityType, pSearchString))
                        {
                            if (lGroupPrincipal != null)
                            {
                                //lGroupPrincipal holds the informations about the AD group
                                lGroup = new AdGroup(lGroupPrincipal);
                            }
                        }
                    }
                }
                catch (PrincipalOperationException)
                {
                    lGroup = null;
                }

                return lGroup;
            }
            ).ConfigureAwait(false);
        }
        #endregion

        #region Find...
        /// <summary>
        /// Finds all <see cref="AdUser"/> and all <see cref="AdGroup"/>, that match to a search string.
        /// </summary>
        /// <param name="pSearchString">The string to search for.</param>
        /// <returns>Returns a object of the type <see cref="List{AdAccount}"/></returns>
        public static List<IAdAccount> Find(string pSearchString)
        {
            bool lSearchOnLocalMachine = false;
            bool lSearchInAdIsToExpensive = false;
            List<IAdAccount> lFoundEntries = new List<IAdAccount>();

            // A search for "CORP\ab" becomes the filter "*ab*" against the CORP domain, so any
            // account containing "ab" matches.
            string lSamAccountName = GetSamAccountNameFromLogin(pSearchString);
            lSamAccountName = "*" + lSamAccountName + "*";

            string lDomain = GetDomainFromLogin(pSearchString);
            
            // A domain equal to the machine name (".\x", or no domain on a non-joined host) means
            // a local search, so the domain query is skipped.
            if (lDomain.ToUpper(CultureInfo.CurrentCulture) == ComputerName.ToUpper(CultureInfo.CurrentCulture))
            {
                lSearchInAdIsToExpensive = true;
            }

            if (string.IsNullOrEmpty(lSamAccountName))
            {
                return lFoundEntries;
            }

            try
            {

                // Groups are added before users, so in the combined result groups come first.
                if (ComputerIsInDomain && !lSearchInAdIsToExpensive)
                {
                    List<IAdGroup> lFoundAdGroups = FindGroups(lSamAccountName, ContextType.Domain, lDomain);
                    lFoundEntries.AddRange(lFoundAdGroups);
                }

                if (ComputerIsInDomain && !lSearchInAdIsToExpensive)
                {
                    List<IAdUser> lFoundAdUsers = FindUsers(lSamAccountName, ContextType.Domain, lDomain, false);
                    lFoundEntries.AddRange(lFoundAdUsers);
                }
            }
            catch (Exception ex) when (ex is PrincipalServerDownException || ex is ArgumentException)
            {
                lSearchOnLocalMachine = true;
            }

            // Local accounts are also searched when the domain returned nothing, so a domain miss
            // can still yield local matches.
            if ((lSearchOnLocalMachine || lFoundEntries.Count == 0) || lSearchInAdIsToExpensive)
            {
                // Unlike the user search, this call sits outside the try block, so an
                // ArgumentException here reaches the caller.
                List<IAdGroup> lFoundLocalGroups = FindGroups(lSamAccountName, ContextType.Machine, lDomain);
                lFoundEntries.AddRange(lFoundLocalGroups);

                try
                {
                    List<IAdUser> lFoundLocalUsers = FindUsers(lSamAccountName, ContextType.Machine, lDomain, false);
                    lFoundEntries.AddRange(lFoundLocalUsers);
                }
                catch (ArgumentException)
                {
                    // Local groups found so far are still returned when the local user search
                    // rejects its arguments.
                    return lFoundEntries;
                }
            }
            return lFoundEntries;
        }
        #endregion

        #region Properties...

        /// <summary>
        /// Gets the domain of the local machine, if there exists one.
        /// </summary>
        /// <returns>Returns the domain as <see cref="String"/></returns>
        public static string ComputerDomain
        {
            get
            {
                // The name is cached after the first successful lookup; a failed lookup leaves the
                // field null, so it is retried on the next read.
                if (m_ComputerDomain == null)
                {
                    try
                    {
                        // GetComputerDomain throws ActiveDirectoryObjectNotFoundException when the
                        // machine is not joined to a domain, and that case is only logged.
                        using (Domain lDomain = Domain.GetComputerDomain())
                        {
                            m_ComputerDomain = lDomain.Name;
                        }
                    }
                    catch (ActiveDirectoryObjectNotFoundException ex)
                    {
                        EventLogger.Write(ex.Message, EventLogEntryType.Warning);
                    }
                }
                return m_ComputerDomain;
            }
        }

        /// <summary>
        /// Finds a account of the type <see cref="AdAccount"/> in the active directory.
        /// </summary>
        /// <param name="pSamAccountName">The SamAccountName of the account.</param>
        /// <param name="pIdentityType">Defines the type of the identification <see cref="IdentityType"/>.</param>
        /// <param name="pDomain">The domain to search in.</param>
        /// <param name="pAttachGroups">Defines if the groups of the user should be attached.</param>
        /// <returns>Returns a object the type <see cref="AdAccount"/>.</returns>
        internal static async Task<IAdAccount> FindAccountInAd(string pSamAccountName, IdentityType pIdentityType, string pDomain, bool pAttachGroups)
        {
            IAdAccount lAdAccount = null;

            DebugLog.Log("Begin FindAccountInAd");

            // Both lookups are started before either is awaited, so they run in parallel.
            Task<AdUser> lTaskFindUser = AdHandler.FindUserInAd(pSamAccountName, pIdentityType, pDomain, pAttachGroups);
            Task<AdGroup> lTaskFindGroup = AdHandler.FindGroupInAd(pSamAccountName, pIdentityType, pDomain);
            try
            {
                // If a guard throws, WhenAll rethrows it and it is logged; the awaits below then
                // rethrow the faulted task's exception.
                await Task.WhenAll(lTaskFindUser, lTaskFindGroup).ConfigureAwait(false);
            }
            catch (InvalidArgumentException ex)
            {
                DebugLog.Log(ex.ToString());
            }

            IAdUser lAdUser = await lTaskFindUser.ConfigureAwait(false);
            if (lAdUser != null)
            {
                lAdAccount = lAdUser;
            }

            // If both a user and a group match, the group wins because it is assigned last.
            IAdGroup lAdGroup = await lTaskFindGroup.ConfigureAwait(false);
            if (lAdGroup != null)
            {
                lAdAccount = lAdGroup;
            }

            DebugLog.Log("End FindAccountInAd");

            return lAdAccount;
        }

        /// <summary>
        /// Finds a account of the type <see cref="AdAccount"/> on the local machine.
        /// </summary>
        /// <param name="pSamAccountName">The SamAccountName of the account.</param>
        /// <param name="pIdentityType">Defines the type of the identification <see cref="IdentityType"/>.</param>
        /// <param name="pAttachGroups">Defines if the groups of the user should be attached.</param>
        /// <returns>Returns a object the type <see cref="AdAccount"/>.</returns>
        internal static async Task<IAdAccount> FindAccountOnLocalMachine(string pSamAccountName, IdentityType pIdentityType, bool pAttachGroups)
        {
            IAdAccount lAdAccount = null;

            DebugLog.Log("Begin FindAccountInAd");

            // Started together so the local user and group lookups run in parallel.
            Task<AdUser> lTaskFindUser = AdHandler.FindUserOnLocalMachine(pSamAccountName, pIdentityType, pAttachGroups);
            Task<AdGroup> lTaskFindGroup = AdHandler.FindGroupOnLocalComputer(pSamAccountName, pIdentityType);
            try
            {
                await Task.WhenAll(lTaskFindUser, lTaskFindGroup).ConfigureAwait(false);
            }
            catch (InvalidArgumentException ex)
            {
                DebugLog.Log(ex.ToString());
            }

            IAdUser lAdUser = await lTaskFindUser.ConfigureAwait(false);
            IAdGroup lAdGroup = await lTaskFindGroup.ConfigureAwait(false);

            if (lAdUser != null)
            {
                lAdAccount = lAdUser;
            }

            if (lAdGroup != null)
            {
                // As in FindAccountInAd, a matching group overrides a matching user.
                lAdAccount = lAdGroup;
            }

            DebugLog.Log("End FindAccountInAd");

            return lAdAccount;
        }

        /// <summary>
        /// Determines if the local machine is linked to a Active Directory.
        /// </summary>
        /// <returns>Returns a objecct of the type <see cref="Boolean"/>.</returns>
        public static bool ComputerIsInDomain
        {
            get
            {
                try
                {
                    DebugLog.Log("Start AdHandler.ComputerIsInDomain");
                    // Only used to test whether the lookup succeeds; the Domain object is disposed
                    // right away.
                    using (Domain lDomain = Domain.GetComputerDomain())
                    {
                        //everything o.k.
                    }
                    DebugLog.Log("End AdHandler.ComputerIsInDomain true");
                    return true;
                }
                catch (ActiveDirectoryObjectNotFoundException)
                {
                    DebugLog.Log("End AdHandler.ComputerIsInDomain false");
                    //Is not in domain, search only on local machine.
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the name of the local machine.
        /// </summary>
        public static string ComputerName
        {
            get
            {
                if (m_ComputerName == null)
                {
                    m_ComputerName = Environment.MachineName;
                }
                return m_ComputerName;
            }
        }

        /// <summary>
        /// Returns the domain of the given pricipal
        /// </summary>
        public static string GetDomainByPrincipal(Principal pPrincipal)
        {
            // Local machine principals have no distinguished name, so the machine name serves as
            // their domain.
            if (pPrincipal.DistinguishedName == null) return ComputerName;

            List<string> lSplittedUserDn = pPrincipal.DistinguishedName.Split(',').ToList();
            List<string> lDnParts = new List<string>();
            StringBuilder lDomain = new StringBuilder();

            foreach (string lUserPart in lSplittedUserDn)
            {
                List<string> lDnPart = lUserPart.Split('=').ToList();

                // Only exact "DC=" components count, so "CN=Anna,OU=X,DC=corp,DC=local" gives
                // "corp.local".
                if (lDnPart.Count == 2 && lDnPart[0] == "DC")
                {
                    lDnParts.Add(lDnPart[1]);
                }
            }
           
            // The DC parts are joined with dots in the order they appear; a DN without DC parts
            // gives "".
            for (int i = 0; i < lDnParts.Count; i++)
            {
                if (i > 0) lDomain.Append(".");
                lDomain.Append(lDnParts[i]);
            }

            return lDomain.ToString();
        }
        #endregion
    }
}
