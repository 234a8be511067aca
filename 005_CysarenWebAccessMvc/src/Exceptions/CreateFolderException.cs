namespace Cysaren.WebAccessMvc.Exceptions {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    ///     This exception class provides remote api methods that throw it back to the client.
    /// </summary>
    [Serializable]
    public class CreateFolderException : Exception {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CreateFolderException() {
        }

        /// <summary>
        /// Standard exception constructor with a message parameter to pass to base class.
        /// </summary>
        /// <param name="message">message text.</param>
        public CreateFolderException(string message) : base(message) {
        }

        /// <summary>
        /// Standard exception constructor with message and inner exception parameters.
        /// </summary>
        /// <param name="message">message text.</param>
        /// <param name="inner">inner exception.</param>
        public CreateFolderException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        ///     This constructor provides the standard exception constructor and is used for serialization as well.
        /// </summary>
        /// <param name="pSerializationInfo">data required for serialization.</param>
        /// <param name="pStreamingContext">ignored.</param>
        protected CreateFolderException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext)
            : base(pSerializationInfo, pStreamingContext) {
        }
    } // end class
} // end ns
