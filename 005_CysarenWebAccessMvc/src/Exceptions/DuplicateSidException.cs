namespace Cysaren.WebAccessMvc.Exceptions {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    ///     This exception class provides remote api methods that throw it back to the client.
    /// </summary>
    [Serializable]
    public class DuplicateSidException : Exception {
        /// <summary>
        ///     This constructor provides the standard exception constructor and is used for serialization as well.
        /// </summary>
        /// <param name="pSerializationInfo">data required for serialization.</param>
        /// <param name="pStreamingContext">ignored.</param>
        protected DuplicateSidException(SerializationInfo pSerializationInfo, 
            StreamingContext pStreamingContext) : base( pSerializationInfo, pStreamingContext ) {
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DuplicateSidException() {
        }

        /// <summary>
        /// Standard exception constructor with a message parameter to pass to base class.
        /// </summary>
        /// <param name="message">message text.</param>
        public DuplicateSidException(string message) : base(message) {
        }

        /// <summary>
        /// Standard exception constructor with message and inner exception parameters.
        /// </summary>
        /// <param name="message">message text.</param>
        /// <param name="inner">inner exception.</param>
        public DuplicateSidException(string message, Exception inner) : base(message, inner) {
        }
    }
} // end ns
