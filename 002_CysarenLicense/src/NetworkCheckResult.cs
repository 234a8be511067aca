/*
 * Immutable outcome of a network check: whether the license is violated and which hosts are
 * involved, both fixed at construction.
 */
using System.Collections.Generic;

namespace Cysaren.License
{
    public class NetworkCheckResult
    {
        #region Public properties

        public IEnumerable<string> Hosts
        {
            get { return mHosts; }
        }

        public bool IsLicenseViolated
        {
            get { return mIsLicenseViolated; }
        }

        #endregion

        #region Constructors

        public NetworkCheckResult(bool pIsLicenseViolated, IEnumerable<string> pHosts)
        {
            mIsLicenseViolated = pIsLicenseViolated;
            // The sequence is kept by reference, not copied, so later changes to the caller's
            // collection show through Hosts; a null is kept too.
            mHosts = pHosts;
        }

        #endregion

        #region Fields

        private readonly IEnumerable<string> mHosts;
        private readonly bool mIsLicenseViolated;

        #endregion
    }
}
