// Stand-in for Windows accounts and Active Directory: the computer's domain, as the accounts file names it.
using System.DirectoryServices.AccountManagement;

namespace System.DirectoryServices.ActiveDirectory
{
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string pMessage) : base(pMessage) { }
    }

    public class Domain : IDisposable
    {
        Domain(string pName)
        {
            Name = pName;
        }

        public string Name { get; private set; }

        /// <summary>The domain of the accounts file; throws when the file names none (a machine outside any domain).</summary>
        public static Domain GetComputerDomain()
        {
            AccountStore lDomain = AccountStore.Domain;
            if (lDomain == null)
                throw new ActiveDirectoryObjectNotFoundException("The local computer is not joined to a domain.");
            return new Domain(lDomain.Name);
        }

        public void Dispose() { }
    }
}
