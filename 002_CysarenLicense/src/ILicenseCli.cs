/*
 * Declares the license operations a command-line front end must offer.
 */
namespace Cysaren.License
{
    public interface ILicenseCli
    {
        void Deregister();
        bool Register();
        bool RegisterOrQuery();
    }
}
