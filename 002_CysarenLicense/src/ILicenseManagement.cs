/*
 * Declares how a license key is installed, validated, removed or exported to a path, with events
 * around key changes; LicenseKeyState reports install and validation outcomes.
 */
using System;

namespace Cysaren.License
{
    public interface ILicenseManagement
    {
        #region Events

        event EventHandler<KeyChangedEventArgs> KeyChanged;
        /// <summary>
        /// KeyChanging handlers get a settable IsCanceled flag; KeyChanged handlers get only
        /// license data.
        /// </summary>
        event EventHandler<KeyChangingEventArgs> KeyChanging;

        #endregion

        void CreatePortableLicense(string pLicensePath);
        LicenseKeyState InstallLicenseKey(string pLicenseKey);
        bool? OpenLicenseKeyDialog();
        void UninstallLicenseKey();
        LicenseKeyState Validate();
    }

    public enum LicenseKeyState
    {
        Valid,
        Invalid,
        Blacklisted,
        Expired,

        [Obsolete("This value does not belong here and needs to be removed.")]
        Canceled
    }
}
