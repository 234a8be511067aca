namespace Cysaren.WebAccessMvc.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Cysaren.ActiveDirectory;

    /// <summary>
    /// Caches AD groups per UPN and drops the whole cache once RequeryInterval has passed since the
    /// last reset.
    /// </summary>
    public class ADGroupCache
    {
        /// <summary>
        /// Der Sync-Block zum Auflösen von Verzeichnisdiensten
        /// </summary>
        private static readonly object cGetGroupsSyncLock = new object();

        private static ADGroupCache m_DefaultCache;
        private DateTime m_LastRequeryTime = DateTime.Now;
        private Dictionary<string, List<ADGroup>> m_AdUserGroups;

        public static ADGroupCache DefaultInstance
        {
            // Creation is not locked, so concurrent first calls may each build an instance.
            get { return m_DefaultCache ?? (m_DefaultCache = new ADGroupCache()); }
        }

        public TimeSpan RequeryInterval { get; set; } = TimeSpan.FromHours(1);

        public List<ADGroup> GetGroupsOfAdUser(string pUpn)
        {
            this.CheckLastRequeryInterval();
            // The cache is read, filled and reset under one lock, so only one thread queries the
            // directory for a UPN and no thread sees the cache half-built or reset in use.
            lock (cGetGroupsSyncLock)
            {
                if (this.m_AdUserGroups == null)
                {
                    this.m_AdUserGroups = new Dictionary<string, List<ADGroup>>();
                }

                // A UPN without '@' is never added.
                if (!this.m_AdUserGroups.ContainsKey(pUpn) && pUpn.Contains("@"))
                {
                    // Namensauflösung: Benutzergruppen ermitteln (incl. Aufteilung in sam account name und domain)
                    var lUserNameParts = pUpn.Split('@');
                    var lAllUserGroups = ADUtils.GetGroupsOfAdUser(lUserNameParts[0], lUserNameParts[1], true);

                    this.m_AdUserGroups.Add(pUpn, lAllUserGroups);
                    return lAllUserGroups;
                }

                // Throws KeyNotFoundException for a UPN without '@' that was never cached.
                return this.m_AdUserGroups[pUpn];
            }
        }

        public ADGroupCache()
        {
            this.Reset();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void CheckLastRequeryInterval()
        {
            // With the default of one hour, a cache reset at 10:00 is kept until 11:00 and cleared
            // on the first call after that.
            if (this.m_LastRequeryTime.AddMinutes(this.RequeryInterval.TotalMinutes) > DateTime.Now)
            {
                // not ready for re-query
                return;
            }

            this.Reset();
        }

        public void Reset()
        {
            lock (cGetGroupsSyncLock)
            {
                this.m_AdUserGroups = null;
                this.m_LastRequeryTime = DateTime.Now;
            }
        }
    }
}
