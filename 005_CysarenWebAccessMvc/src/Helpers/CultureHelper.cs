using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cysaren.WebAccessMvc.Helpers
{
    public static class CultureHelper
    {
        /// <summary>
        /// Order matters, because the first entry is the default culture.
        /// </summary>
        private static readonly List<string> m_ProvidedCultures = new List<string> {
            "en-US", // English [EN]
            "de-De"  // German  [DE]
        };

        public static bool IsRightToLeft() => Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft;

        public static string GetImplementedCulture(string pCultureName)
        {
            // A null or empty name falls back to the default rather than failing.
            if (string.IsNullOrEmpty(pCultureName))
            {
                return DefaultCulture;
            }

            // The match ignores case, but the caller's spelling is returned, not the list entry.
            // For example "EN-us" comes back as "EN-us".
            if (m_ProvidedCultures.Where((string c) => c.Equals(pCultureName, StringComparison.OrdinalIgnoreCase)).Any())
            {
                return pCultureName;
            }
            return DefaultCulture; 
        }

        /// <summary>
        /// First provided culture is the default culture; this will be returned if user tries
        /// to set an unsupported culture.
        /// </summary>
        public static string DefaultCulture => m_ProvidedCultures[0];

        public static string GetCurrentCulture => Thread.CurrentThread.CurrentCulture.Name;
    }
}
