/*
 * Exposes read-only license data: identifiers, counts, flags, portability, and the key as full and
 * short strings.
 */
namespace Cysaren.License
{
    public interface ILicenseInformation
    {
        int CustomerID { get; }
        int InstanceCount { get; }
        int FeatureFlags { get; }
        bool IsPortable { get; }
        string LicenseKey { get; }
        int NumericalValue { get; }
        string ShortLicenseKey { get; }
    }
}
