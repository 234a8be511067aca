/*
 * Exception for a rejected host name; it adds no fields, so the base Exception class holds all of
 * its state.
 */
using System;
using System.Runtime.Serialization;

namespace Cysaren.WebAccess.Mvc.CustomSetup.Exceptions {
	[Serializable]
	public class InvalidHostNameException : Exception {
		public InvalidHostNameException() { }
		public InvalidHostNameException(string message) : base(message) { }
		public InvalidHostNameException(string message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// Called during deserialization; the base constructor restores the stored message and
		/// inner exception.
		/// </summary>
		protected InvalidHostNameException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext) : base(pSerializationInfo, pStreamingContext) { }
	}
}
