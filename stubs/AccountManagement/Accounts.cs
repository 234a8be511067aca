// Stand-in for Windows accounts and Active Directory (System.DirectoryServices.AccountManagement): the accounts file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    internal class AccountEntry
    {
        public bool IsGroup;
        public string Name, Password, Sid, DisplayName;
        public string[] Groups = new string[0];
        public AccountStore Store;
    }

    /// <summary>The accounts of the machine or of the one domain, read from the file named by CYSAREN_ACCOUNTS_FILE
    /// (default: accounts.xml beside this assembly).</summary>
    internal class AccountStore
    {
        public string Name, NetBiosName;
        public bool IsDomain;
        public List<AccountEntry> Entries = new List<AccountEntry>();

        public static string FilePath
        {
            get
            {
                string lFile = Environment.GetEnvironmentVariable("CYSAREN_ACCOUNTS_FILE");
                if (string.IsNullOrEmpty(lFile))
                    lFile = Path.Combine(Path.GetDirectoryName(new Uri(typeof(AccountStore).Assembly.CodeBase).LocalPath), "accounts.xml");
                return lFile;
            }
        }

        static XElement Document
        {
            get { return XDocument.Load(FilePath).Root; }
        }

        static AccountStore Read(XElement pElement, string pName, string pNetBiosName, bool pIsDomain)
        {
            var lStore = new AccountStore { Name = pName, NetBiosName = pNetBiosName, IsDomain = pIsDomain };
            foreach (XElement lElement in pElement.Elements())
                lStore.Entries.Add(new AccountEntry
                {
                    IsGroup = lElement.Name.LocalName == "Group",
                    Name = (string)lElement.Attribute("sAMAccountName") ?? (string)lElement.Attribute("name"),
                    Password = (string)lElement.Attribute("password"),
                    Sid = (string)lElement.Attribute("sid"),
                    DisplayName = (string)lElement.Attribute("displayName"),
                    Groups = ((string)lElement.Attribute("groups") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                    Store = lStore
                });
            return lStore;
        }

        public static AccountStore Machine
        {
            get { return Read(Document.Element("Machine") ?? new XElement("Machine"), Environment.MachineName, Environment.MachineName, false); }
        }

        /// <summary>The domain of the file, or null when the machine is in none.</summary>
        public static AccountStore Domain
        {
            get
            {
                XElement lDomain = Document.Element("Domain");
                // Without a netbios attribute the NetBIOS name is the DNS name's first label
                // upper-cased, so "corp.local" gives "CORP"; a real domain's NetBIOS name is
                // configured and can differ.
                return lDomain == null ? null : Read(lDomain, (string)lDomain.Attribute("name"), (string)lDomain.Attribute("netbios") ?? ((string)lDomain.Attribute("name")).Split('.')[0].ToUpperInvariant(), true);
            }
        }

        public bool Answers(string pName)
        {
            return pName == null || pName.Equals(Name, StringComparison.OrdinalIgnoreCase) || pName.Equals(NetBiosName, StringComparison.OrdinalIgnoreCase);
        }

        public string DistinguishedName(AccountEntry pEntry)
        {
            if (!IsDomain)
                return null;
            // Every account is placed in CN=Users, so ann in corp.local gives
            // CN=ann,CN=Users,DC=corp,DC=local; Active Directory uses the object's real container.
            return "CN=" + pEntry.Name + ",CN=Users," + string.Join(",", Name.Split('.').Select(p => "DC=" + p));
        }
    }
}
