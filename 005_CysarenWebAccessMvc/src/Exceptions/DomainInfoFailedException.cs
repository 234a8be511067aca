namespace Cysaren.WebAccessMvc.Exceptions {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    ///     This exception class provides remote api methods that throw it back to the client.
    /// </summary>
    [Serializable]
    public class DomainInfoFailedException : Exception {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public DomainInfoFailedException() {
        }

        /// <summary>
        /// Standard exception constructor with a message parameter to pass to base class.
        /// </summary>
        /// <param name="pMessage">message text.</param>
        public DomainInfoFailedException(string pMessage) : base(pMessage) {
        }

        /// <summary>
        /// Standard exception constructor with message and inner exception parameters.
        /// </summary>
        /// <param name="pMessage">message text.</param>
        /// <param name="pInner">inner exception.</param>
        public DomainInfoFailedException(string pMessage, Exception pInner) : base(pMessage, pInner) {
        }

        /// <summary>
        /// This constructor provides the standard exception constructor and is used for serialization as well.
        /// </summary>
        /// <param name="pSerializationInfo">data required for serialization.</param>
        /// <param name="pStreamingContext">ignored.</param>
        protected DomainInfoFailedException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext)
            : base(pSerializationInfo, pStreamingContext) {
        }
    } // end class
} // end ns
