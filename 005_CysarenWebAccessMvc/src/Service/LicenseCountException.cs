/*
 * An exception type with no members of its own; every constructor hands its arguments unchanged to
 * the matching Exception constructor.
 */
using System;

namespace Cysaren.WebAccessMvc.Service
{
    [Serializable()]
    public class LicenseCountException : Exception
    {
        public LicenseCountException() : base()
        {
        }
        public LicenseCountException(string pMessage) : base(pMessage) { }

        public LicenseCountException(string pMessage, Exception pInnerException) : base(pMessage, pInnerException)  { }

        /// <summary>
        /// Rebuilds the exception when it is deserialized, which works together with the
        /// Serializable attribute.
        /// </summary>
        protected LicenseCountException(System.Runtime.Serialization.SerializationInfo pInfo, System.Runtime.Serialization.StreamingContext pContext) : base(pInfo, pContext)  { }
    }
}
