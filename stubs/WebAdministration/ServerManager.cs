// Stand-in for IIS (Microsoft.Web.Administration): sites, applications, virtual directories, bindings and application
// pools, kept in one applicationHost-style XML file named by the setting INETSRV_CONFIG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public sealed class ServerManager : IDisposable
    {
        readonly XDocument mDocument;

        /// <summary>The configuration file: setting INETSRV_CONFIG, else inetsrv/applicationHost.config under the common data folder.</summary>
        public static string ConfigurationPath
        {
            get
            {
                string lPath = Environment.GetEnvironmentVariable("INETSRV_CONFIG");
                return string.IsNullOrEmpty(lPath)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "inetsrv", "applicationHost.config")
                    : lPath;
            }
        }

        /// <summary>
        /// Unlike the real ServerManager, which reads applicationHost.config from the inetsrv
        /// config folder under the Windows system folder, this stub reads the file named by
        /// INETSRV_CONFIG or one under the common application data folder. Where that file is
        /// missing, it builds a default site and pool in memory, while the real class reports an
        /// error when it cannot read its configuration.
        /// </summary>
        public ServerManager()
        {
            mDocument = File.Exists(ConfigurationPath) ? XDocument.Load(ConfigurationPath) : NewConfiguration();
        }

        /// <summary>A fresh web server: the default site on port 80 in its default pool.</summary>
        static XDocument NewConfiguration()
        {
            string lRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "inetpub", "wwwroot");
            return new XDocument(new XElement("configuration", new XElement("system.applicationHost",
                new XElement("applicationPools", PoolElement("DefaultAppPool")),
                new XElement("sites", new XElement("site", new XAttribute("name", "Default Web Site"), new XAttribute("id", 1),
                    ApplicationElement("/", "DefaultAppPool", lRoot),
                    new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:80:"))))))));
        }

        internal static XElement PoolElement(string pName)
        {
            return new XElement("add", new XAttribute("name", pName), new XAttribute("managedRuntimeVersion", "v4.0"),
                new XElement("processModel", new XAttribute("identityType", ProcessModelIdentityType.ApplicationPoolIdentity)));
        }

        internal static XElement ApplicationElement(string pPath, string pPool, string pPhysicalPath)
        {
            return new XElement("application", new XAttribute("path", pPath), new XAttribute("applicationPool", pPool),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", pPhysicalPath)));
        }

        XElement Host
        {
            get { return mDocument.Root.Element("system.applicationHost"); }
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(Host.Element("sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(Host.Element("applicationPools")); }
        }

        public void CommitChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationPath));
            mDocument.Save(ConfigurationPath);
        }

        /// <summary>
        /// Dispose does nothing in this stub, while the real ServerManager releases its
        /// configuration objects here.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class ElementCollection<T> : IEnumerable<T>
    {
        protected readonly XElement Parent;

        protected ElementCollection(XElement pParent)
        {
            Parent = pParent;
        }

        protected abstract IEnumerable<T> Items { get; }

        public int Count
        {
            get { return Items.Count(); }
        }

        /// <summary>The element an item wraps, for removing it.</summary>
        protected abstract XElement ElementOf(T pItem);

        /// <summary>The item of that name (not case-sensitive), or null.</summary>
        protected T Named(Func<T, string> pName, string pValue)
        {
            return Items.FirstOrDefault(i => string.Equals(pName(i), pValue, StringComparison.OrdinalIgnoreCase));
        }

        public void Remove(T pItem)
        {
            ElementOf(pItem).Remove();
        }

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SiteCollection : ElementCollection<Site>
    {
        internal SiteCollection(XElement pParent) : base(pParent) { }

        protected override IEnumerable<Site> Items
        {
            get { return Parent.Elements("site").Select(e => new Site(e)); }
        }

        public Site this[string pName]
        {
            get { return Named(s => s.Name, pName); }
        }

        /// <summary>A new site with the next free id, its root application in the default pool and one binding.</summary>
        public Site Add(string pName, string pProtocol, string pBindingInformation, string pPhysicalPath)
        {
            long lId = Items.Select(s => s.Id).DefaultIfEmpty(0).Max() + 1;
            var lElement = new XElement("site", new XAttribute("name", pName), new XAttribute("id", lId),
                ServerManager.ApplicationElement("/", "DefaultAppPool", pPhysicalPath),
                new XElement("bindings", new XElement("binding", new XAttribute("protocol", pProtocol), new XAttribute("bindingInformation", pBindingInformation))));
            Parent.Add(lElement);
            return new Site(lElement);
        }

        protected override XElement ElementOf(Site pItem)
        {
            return pItem.Element;
        }
    }

    public class Site
    {
        internal readonly XElement Element;

        internal Site(XElement pElement)
        {
            Element = pElement;
        }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
            set { Element.SetAttributeValue("name", value); }
        }

        public long Id
        {
            get { return (long)Element.Attribute("id"); }
            set { Element.SetAttributeValue("id", value); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }

        public BindingCollection Bindings
        {
            get
            {
                XElement lBindings = Element.Element("bindings");
                if (lBindings == null)
                    Element.Add(lBindings = new XElement("bindings"));
                return new BindingCollection(lBindings);
            }
        }
    }

    public class ApplicationCollection : ElementCollection<Application>
    {
        internal ApplicationCollection(XElement pParent) : base(pParent) { }

        protected override IEnumerable<Application> Items
        {
            get { return Parent.Elements("application").Select(e => new Application(e)); }
        }

        public Application this[string pPath]
        {
            get { return Named(a => a.Path, pPath); }
        }

        public Application Add(string pPath, string pPhysicalPath)
        {
            XElement lElement = ServerManager.ApplicationElement(pPath, "DefaultAppPool", pPhysicalPath);
            Parent.Add(lElement);
            return new Application(lElement);
        }

        protected override XElement ElementOf(Application pItem)
        {
            return pItem.Element;
        }
    }

    public class Application
    {
        internal readonly XElement Element;

        internal Application(XElement pElement)
        {
            Element = pElement;
        }

        public string Path
        {
            get { return (string)Element.Attribute("path"); }
        }

        public string ApplicationPoolName
        {
            get { return (string)Element.Attribute("applicationPool"); }
            set { Element.SetAttributeValue("applicationPool", value); }
        }

        public IEnumerable<VirtualDirectory> VirtualDirectories
        {
            get { return Element.Elements("virtualDirectory").Select(e => new VirtualDirectory(e)).ToList(); }
        }
    }

    public class VirtualDirectory
    {
        readonly XElement mElement;

        internal VirtualDirectory(XElement pElement)
        {
            mElement = pElement;
        }

        public string Path
        {
            get { return (string)mElement.Attribute("path"); }
        }

        public string PhysicalPath
        {
            get { return (string)mElement.Attribute("physicalPath"); }
            set { mElement.SetAttributeValue("physicalPath", value); }
        }
    }

    public class BindingCollection : ElementCollection<Binding>
    {
        internal BindingCollection(XElement pParent) : base(pParent) { }

        protected override IEnumerable<Binding> Items
        {
            get { return Parent.Elements("binding").Select(e => new Binding(e)); }
        }

        protected override XElement ElementOf(Binding pItem)
        {
            return pItem.Element;
        }

        public Binding Add(string pBindingInformation, string pProtocol)
        {
            var lElement = new XElement("binding", new XAttribute("protocol", pProtocol), new XAttribute("bindingInformation", pBindingInformation));
            Parent.Add(lElement);
            return new Binding(lElement);
        }
    }

    /// <summary>A binding; its information reads "address:port:host name".</summary>
    public class Binding
    {
        internal readonly XElement Element;

        internal Binding(XElement pElement)
        {
            Element = pElement;
        }

        public string Protocol
        {
            get { return (string)Element.Attribute("protocol"); }
        }

        public string BindingInformation
        {
            get { return (string)Element.Attribute("bindingInformation"); }
        }

        string Part(int pIndex)
        {
            string[] lParts = BindingInformation.Split(':');
            return lParts.Length > pIndex ? lParts[pIndex] : string.Empty;
        }

        public string Host
        {
            get { return Part(2); }
        }

        public string Address
        {
            get { return Part(0); }
        }

        public int Port
        {
            get { return int.Parse(Part(1), CultureInfo.InvariantCulture); }
        }
    }

    public class ApplicationPoolCollection : ElementCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement pParent) : base(pParent) { }

        protected override IEnumerable<ApplicationPool> Items
        {
            get { return Parent.Elements("add").Select(e => new ApplicationPool(e)); }
        }

        public ApplicationPool this[string pName]
        {
            get { return Named(p => p.Name, pName); }
        }

        public ApplicationPool Add(string pName)
        {
            XElement lElement = ServerManager.PoolElement(pName);
            Parent.Add(lElement);
            return new ApplicationPool(lElement);
        }

        protected override XElement ElementOf(ApplicationPool pItem)
        {
            return pItem.Element;
        }
    }

    public class ApplicationPool
    {
        internal readonly XElement Element;

        internal ApplicationPool(XElement pElement)
        {
            Element = pElement;
        }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
        }

        public string ManagedRuntimeVersion
        {
            get { return (string)Element.Attribute("managedRuntimeVersion"); }
            set { Element.SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ProcessModel ProcessModel
        {
            get { return new ProcessModel(Element.Element("processModel")); }
        }

        /// <summary>When the pool's worker was last restarted, null if never.</summary>
        public DateTime? LastRecycle
        {
            get { return (DateTime?)Element.Attribute("lastRecycle"); }
        }

        /// <summary>Restarts the pool's worker at once; like IIS this needs no CommitChanges.</summary>
        public ObjectState Recycle()
        {
            // In IIS, Recycle restarts the pool's worker process through the activation service
            // and writes nothing to applicationHost.config. This stub instead stamps a lastRecycle
            // attribute both in the file on disk and in the loaded element, and it always returns
            // Started whatever state the pool is in.
            var lDocument = XDocument.Load(ServerManager.ConfigurationPath);
            XElement lPool = lDocument.Descendants("applicationPools").Elements("add").First(e => (string)e.Attribute("name") == Name);
            DateTime lNow = DateTime.Now;
            lPool.SetAttributeValue("lastRecycle", lNow);
            Element.SetAttributeValue("lastRecycle", lNow);
            lDocument.Save(ServerManager.ConfigurationPath);
            return ObjectState.Started;
        }
    }

    public class ProcessModel
    {
        readonly XElement mElement;

        internal ProcessModel(XElement pElement)
        {
            mElement = pElement;
        }

        public ProcessModelIdentityType IdentityType
        {
            // A processModel element without an identityType attribute makes Enum.Parse throw
            // here, while the real class falls back to the schema default,
            // ApplicationPoolIdentity.
            get { return (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), (string)mElement.Attribute("identityType")); }
            set { mElement.SetAttributeValue("identityType", value); }
        }

        public string UserName
        {
            get { return (string)mElement.Attribute("userName") ?? string.Empty; }
            set { mElement.SetAttributeValue("userName", value); }
        }
    }
}
