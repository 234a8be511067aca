/*
 * Exception type callers can catch on its own for this setup failure; every constructor just
 * forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Cysaren.WebAccess.Mvc.CustomSetup.Exceptions;

[Serializable]
public class RegisterAspNetException : Exception
{
	#region C'tors
	public RegisterAspNetException()  {}
	public RegisterAspNetException(string message)  : base(message) {}
    /// <summary>
    /// Keeps the lower-level error as InnerException.
    /// </summary>
    public RegisterAspNetException(string message, Exception inner) : base(message, inner) {}

    protected RegisterAspNetException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext) : base(pSerializationInfo, pStreamingContext) {}
	#endregion C'tors
}
