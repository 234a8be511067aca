using System;
using System.Runtime.Serialization;

namespace Cysaren.WebAccessMvc.Exceptions {
    /// <summary>
    /// This exception will be thrown if an address does not have an 
    /// associated inbound SMTP suffix i.e. "@target".
    /// </summary>
    [Serializable]
    public class InvalidSuffixException : Exception {
        /// <summary>
        /// Exception constructor that accepts info and context.
        /// </summary>
        /// <param name="pInfo">Standard exception serialization info.</param>
        /// <param name="pContext">Standard exception serialization context.</param>
        protected InvalidSuffixException(SerializationInfo pInfo, StreamingContext pContext) :
            base(pInfo, pContext) {
        }

        /// <summary>
        /// Parameterless exception constructor.
        /// </summary>
        public InvalidSuffixException() {
        }

        /// <summary>
        /// Exception constructor that takes a message to pass to the standard exception base constructor.
        /// </summary>
        /// <param name="pMessage">custom error message.</param>
        public InvalidSuffixException(string pMessage) : base(pMessage) {
        }

        /// <summary>
        /// Exception constructor that takes a message along with an inner exception to pass to the standard exception base constructor.
        /// </summary>
        /// <param name="pMessage">custom error message.</param>
        /// <param name="pInnerException">inner exception.</param>
        public InvalidSuffixException(string pMessage, Exception pInnerException) : 
            base(pMessage, pInnerException) {
        }
    }
}
