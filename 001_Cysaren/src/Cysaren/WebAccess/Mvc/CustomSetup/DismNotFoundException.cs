/*
 * Serializable exception type whose constructors all pass the message, inner exception or
 * serialization data straight to Exception.
 */
using System;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    [Serializable]
    public class DismNotFoundException : Exception
    {
        public DismNotFoundException()
        {
        }

        public DismNotFoundException(string message)
            : base(message)
        {
        }

        public DismNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The serializer calls this constructor to rebuild the exception; a type marked
        /// Serializable needs it.
        /// </summary>
        protected DismNotFoundException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
