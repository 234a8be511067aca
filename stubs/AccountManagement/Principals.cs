// Stand-in for Windows accounts and Active Directory (System.DirectoryServices.AccountManagement): contexts,
// principals, the search by example and the exceptions its callers catch.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }

    public enum IdentityType
    {
        SamAccountName = 0,
        Name = 1,
        UserPrincipalName = 2,
        DistinguishedName = 3,
        Sid = 4,
        Guid = 5
    }

    public class PrincipalException : Exception
    {
        public PrincipalException(string pMessage) : base(pMessage) { }
    }

    public class PrincipalServerDownException : PrincipalException
    {
        public PrincipalServerDownException(string pMessage) : base(pMessage) { }
    }

    public class PrincipalOperationException : PrincipalException
    {
        public PrincipalOperationException(string pMessage) : base(pMessage) { }
    }

    public class MultipleMatchesException : PrincipalException
    {
        public MultipleMatchesException(string pMessage) : base(pMessage) { }
    }

    public class PrincipalContext : IDisposable
    {
        internal readonly AccountStore Store;

        public PrincipalContext(ContextType pContextType) : this(pContextType, null) { }

        public PrincipalContext(ContextType pContextType, string pName)
        {
            ContextType = pContextType;
            Store = pContextType == ContextType.Machine ? AccountStore.Machine : AccountStore.Domain;
            if (Store == null || !Store.Answers(pName))
                throw new PrincipalServerDownException("The server could not be contacted: " + (pName ?? pContextType.ToString()) + ".");
        }

        public ContextType ContextType { get; private set; }

        public string Name
        {
            // Gives the store's name from the file even when the constructor got null or the
            // NetBIOS form; the library returns the name that was passed in.
            get { return Store.Name; }
        }

        public string ConnectedServer
        {
            get { return Store.Name; }
        }

        public bool ValidateCredentials(string pUserName, string pPassword)
        {
            AccountEntry lUser = Principal.Find(this, false, IdentityType.SamAccountName, pUserName).SingleOrDefault();
            // A plain string compare with the file's password, and an entry without one never
            // validates; the library checks the logon against the machine or the domain.
            return lUser != null && lUser.Password != null && lUser.Password == pPassword;
        }

        public void Dispose() { }
    }

    public abstract class Principal : IDisposable
    {
        internal AccountEntry Entry;
        string mSamAccountName;

        protected Principal(PrincipalContext pContext)
        {
            Context = pContext;
        }

        public PrincipalContext Context { get; private set; }

        public ContextType ContextType
        {
            get { return Context.ContextType; }
        }

        public string SamAccountName
        {
            get { return Entry != null ? Entry.Name : mSamAccountName; }
            set { mSamAccountName = value; }
        }

        public string Name
        {
            get { return SamAccountName; }
        }

        public string DisplayName
        {
            // Falls back to the account name; the library gives null when no display name is set.
            get { return Entry == null ? null : Entry.DisplayName ?? Entry.Name; }
        }

        public SecurityIdentifier Sid
        {
            get { return Entry == null ? null : new SecurityIdentifier(Entry.Sid); }
        }

        public string DistinguishedName
        {
            get { return Entry == null ? null : Entry.Store.DistinguishedName(Entry); }
        }

        public string UserPrincipalName
        {
            // Built as name@domain; the library reads the stored UPN, which can be unset or carry
            // another suffix.
            get { return Entry != null && Entry.Store.IsDomain && !Entry.IsGroup ? Entry.Name + "@" + Entry.Store.Name : null; }
        }

        /// <summary>The groups this principal is a direct member of, from its own context.</summary>
        public PrincipalSearchResult<Principal> GetGroups()
        {
            var lGroups = Context.Store.Entries.Where(e => e.IsGroup && Entry != null && Entry.Groups.Contains(e.Name, StringComparer.OrdinalIgnoreCase));
            return new PrincipalSearchResult<Principal>(lGroups.Select(e => Wrap(Context, e)));
        }

        internal static Principal Wrap(PrincipalContext pContext, AccountEntry pEntry)
        {
            Principal lPrincipal = pEntry.IsGroup ? (Principal)new GroupPrincipal(pContext) : new UserPrincipal(pContext);
            lPrincipal.Entry = pEntry;
            return lPrincipal;
        }

        internal static IEnumerable<AccountEntry> Find(PrincipalContext pContext, bool pGroup, IdentityType pIdentityType, string pValue)
        {
            if (pValue == null)
                return Enumerable.Empty<AccountEntry>();
            string lName = pValue.Contains("\\") ? pValue.Substring(pValue.IndexOf('\\') + 1) : pValue;
            // Every identity type but Sid matches the account name here, so a UPN, distinguished
            // name or GUID finds nothing unless it equals that name; the library matches the type
            // asked for.
            return pContext.Store.Entries.Where(e => e.IsGroup == pGroup && (pIdentityType == IdentityType.Sid
                ? string.Equals(e.Sid, pValue, StringComparison.OrdinalIgnoreCase)
                : string.Equals(e.Name, lName, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        internal static Principal FindOne(PrincipalContext pContext, bool pGroup, IdentityType pIdentityType, string pValue)
        {
            List<AccountEntry> lFound = Find(pContext, pGroup, pIdentityType, pValue).ToList();
            if (lFound.Count > 1)
                throw new MultipleMatchesException("More than one principal matches " + pValue + ".");
            return lFound.Count == 0 ? null : Wrap(pContext, lFound[0]);
        }

        public void Dispose() { }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext pContext) : base(pContext) { }

        public static UserPrincipal FindByIdentity(PrincipalContext pContext, IdentityType pIdentityType, string pIdentityValue)
        {
            return (UserPrincipal)FindOne(pContext, false, pIdentityType, pIdentityValue);
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext pContext) : base(pContext) { }

        public static GroupPrincipal FindByIdentity(PrincipalContext pContext, IdentityType pIdentityType, string pIdentityValue)
        {
            return (GroupPrincipal)FindOne(pContext, true, pIdentityType, pIdentityValue);
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        readonly List<T> mItems;

        internal PrincipalSearchResult(IEnumerable<T> pItems)
        {
            mItems = pItems.ToList();
        }

        public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Dispose() { }
    }

    /// <summary>Search by example: the query filter's type and its SamAccountName, where * matches any text.</summary>
    public class PrincipalSearcher : IDisposable
    {
        readonly Principal mQueryFilter;

        public PrincipalSearcher(Principal pQueryFilter)
        {
            mQueryFilter = pQueryFilter;
        }

        public PrincipalSearchResult<Principal> FindAll()
        {
            string lPattern = "^" + Regex.Escape(mQueryFilter.SamAccountName ?? "*").Replace("\\*", ".*") + "$";
            bool lGroup = mQueryFilter is GroupPrincipal;
            return new PrincipalSearchResult<Principal>(mQueryFilter.Context.Store.Entries
                .Where(e => e.IsGroup == lGroup && Regex.IsMatch(e.Name, lPattern, RegexOptions.IgnoreCase))
                .Select(e => Principal.Wrap(mQueryFilter.Context, e)));
        }

        public void Dispose() { }
    }
}
