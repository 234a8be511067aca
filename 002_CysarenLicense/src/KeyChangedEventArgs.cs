/*
 * Event data holding the license information for a key change; it is set once in the constructor
 * and only read afterwards.
 */
using System;

namespace Cysaren.License
{
    public class KeyChangedEventArgs : EventArgs
    {
        #region Public properties

        public ILicenseInformation LicenseInformation
        {
            get { return mLicenseInformation; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// No null check: a null argument is stored and returned as is.
        /// </summary>
        public KeyChangedEventArgs(ILicenseInformation pLicenseInformation)
        {
            mLicenseInformation = pLicenseInformation;
        }

        #endregion

        #region Fields

        private readonly ILicenseInformation mLicenseInformation;

        #endregion
    }
}
