/*
 * Separate exception type for catching this setup failure apart from others, with no state beyond
 * what Exception stores.
 */
using System;
using System.Runtime.Serialization;

namespace Cysaren.WebAccess.Mvc.CustomSetup.Exceptions;

[Serializable]
public class ApplicationPoolException : Exception
{
	#region C'tors
	public ApplicationPoolException()  {}
	public ApplicationPoolException(string message) : base(message) {}
    /// <summary>
    /// Keeps the causing exception as InnerException.
    /// </summary>
    public ApplicationPoolException(string message, Exception inner) : base(message, inner) {}

    protected ApplicationPoolException(SerializationInfo pInfo, StreamingContext pContext) : base(pInfo, pContext) {}
	#endregion C'tors
}	
