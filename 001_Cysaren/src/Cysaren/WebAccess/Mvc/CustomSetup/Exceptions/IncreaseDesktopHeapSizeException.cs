/*
 * Distinct exception type for this setup failure; it adds no fields, so the message and inner
 * exception carry all detail.
 */
using System;
using System.Runtime.Serialization;

namespace Cysaren.WebAccess.Mvc.CustomSetup.Exceptions;

[Serializable]
public class IncreaseDesktopHeapSizeException : Exception
{
	#region C'tors
	public IncreaseDesktopHeapSizeException()  {}
	public IncreaseDesktopHeapSizeException(string message): base(message) {}
    public IncreaseDesktopHeapSizeException(string message, Exception inner) : base(message, inner) {}

    /// <summary>
    /// Deserialization constructor; passes the stored state straight to Exception.
    /// </summary>
    protected IncreaseDesktopHeapSizeException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext) : base(pSerializationInfo, pStreamingContext) {}
	#endregion C'tors
}
