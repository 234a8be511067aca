/*
 * Result types of a licence check: enums for type and state, a key that formats itself in groups
 * of five, a maintenance end date, and LicenseInformation, which bundles them and starts with a
 * non-null maintenance record and key.
 */
using System;

namespace Cysaren.License
{
    public enum LicenseType
    {
        Trial,
        Permanent,
        Perpetual,
        Subscription,
        Computer
    }

    public enum LicenseState
    {
        Valid,
        NeedsActivation,
        Expired,
        NotLicensed
    }

    public class LicenseKey
    {
        public LicenseKey(string pKey)
        {
            // A null key becomes empty, so Formatted never dereferences null; an empty key formats
            // as an empty string because zero groups are built.
            Key = pKey ?? string.Empty;
        }

        public string Key { get; }

        /// <summary>The key in groups of five characters, e.g. ABCDE-FGHIJ-K.</summary>
        public string Formatted
        {
            get
            {
                // Example: "abcde-fghij k" becomes "ABCDEFGHIJK" (11 characters), giving (11 + 4)
                // / 5 = 3 groups; the last Substring takes Min(5, 11 - 10) = 1 character, so the
                // result is ABCDE-FGHIJ-K.
                string lPlain = Key.Replace("-", string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
                var lGroups = new string[(lPlain.Length + 4) / 5];
                for (int i = 0; i < lGroups.Length; i++)
                    lGroups[i] = lPlain.Substring(i * 5, Math.Min(5, lPlain.Length - i * 5));
                return string.Join("-", lGroups);
            }
        }
    }

    public class LicenseMaintenance
    {
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// What the licence manager found out about the installed licence.
    /// </summary>
    public class LicenseInformation
    {
        public LicenseType Type { get; set; }
        public LicenseState State { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public LicenseMaintenance Maintenance { get; set; } = new LicenseMaintenance();
        public int NumericalValue { get; set; }
        public int CustomerID { get; set; }
        public LicenseKey LicenseKey { get; set; } = new LicenseKey(null);
    }
}
