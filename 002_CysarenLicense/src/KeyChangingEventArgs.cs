/*
 * Event data for a pending key change: the license information is fixed at construction, while
 * IsCanceled is the only settable part.
 */
using System;

namespace Cysaren.License
{
    public class KeyChangingEventArgs : EventArgs
    {
        #region Public properties

        public bool IsCanceled
        {
            get { return mIsCancelled; }
            set { mIsCancelled = value; }
        }

        public ILicenseInformation LicenseInformation
        {
            get { return mLicenseInformation; }
        }

        #endregion

        #region Constructors

        public KeyChangingEventArgs(ILicenseInformation pLicenseInformation)
        {
            mLicenseInformation = pLicenseInformation;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Starts false, so the change counts as not canceled unless a handler sets it.
        /// </summary>
        private bool mIsCancelled;
        private readonly ILicenseInformation mLicenseInformation;

        #endregion
    }
}
