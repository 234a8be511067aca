/*
 * Exception for a machine that lacks the required .NET runtime; with no fields of its own, all of
 * its state sits in the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Cysaren.WebAccess.Mvc.CustomSetup.Exceptions {
	[Serializable]
	public class MissingDotNetFrameworkException : Exception {
		public MissingDotNetFrameworkException() { }
		public MissingDotNetFrameworkException(string message) : base(message) { }
		public MissingDotNetFrameworkException(string message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// The formatter calls this during deserialization, and the base constructor rebuilds the
		/// message and inner exception.
		/// </summary>
		protected MissingDotNetFrameworkException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext) : base(pSerializationInfo, pStreamingContext) { }
	}
}
