// Stand-in for WMI (System.Management): answers "SELECT UserName FROM Win32_ComputerSystem" with the logged-on user,
// "MACHINE\user" from the setting WMI_USERNAME or else this process's user. Other queries are not supported.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        readonly Dictionary<string, object> mProperties;

        internal ManagementBaseObject(Dictionary<string, object> pProperties)
        {
            mProperties = pProperties;
        }

        public object this[string pPropertyName]
        {
            get { return mProperties[pPropertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementBaseObject> mObjects;

        internal ManagementObjectCollection(List<ManagementBaseObject> pObjects)
        {
            mObjects = pObjects;
        }

        public int Count
        {
            get { return mObjects.Count; }
        }

        public IEnumerator GetEnumerator() { return mObjects.GetEnumerator(); }

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string mQuery;

        public ManagementObjectSearcher(string pQuery)
        {
            mQuery = pQuery;
        }

        public ManagementObjectCollection Get()
        {
            // This stub throws for any query other than this one, whereas System.Management hands
            // any WQL query to the WMI service. The user name comes from WMI_USERNAME or from this
            // process, not from the machine's logged-on session.
            if (!Regex.IsMatch(mQuery, @"^\s*SELECT\s+UserName\s+FROM\s+Win32_ComputerSystem\s*$", RegexOptions.IgnoreCase))
                throw new NotSupportedException("The WMI stand-in answers only SELECT UserName FROM Win32_ComputerSystem.");
            string lUser = Environment.GetEnvironmentVariable("WMI_USERNAME");
            if (string.IsNullOrEmpty(lUser))
                lUser = Environment.MachineName + "\\" + Environment.UserName;
            return new ManagementObjectCollection(new List<ManagementBaseObject>
            {
                new ManagementBaseObject(new Dictionary<string, object> { { "UserName", lUser } })
            });
        }

        public void Dispose() { }
    }
}
