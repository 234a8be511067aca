/*
 * Exception type that lets setup callers catch this failure separately; it carries only a message
 * and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Cysaren.WebAccess.Mvc.CustomSetup.Exceptions;

[Serializable]
public class InvalidBindingInformationException : Exception
{
	#region C'tors
	public InvalidBindingInformationException()  {}
	public InvalidBindingInformationException(string message) : base(message) {}
    public InvalidBindingInformationException(string message, Exception inner) : base(message, inner) {}

    /// <summary>
    /// Rebuilds the exception during deserialization, which [Serializable] types require.
    /// </summary>
    protected InvalidBindingInformationException(SerializationInfo pInfo, StreamingContext pContext) : base(pInfo, pContext) {}
	#endregion C'tors
}
