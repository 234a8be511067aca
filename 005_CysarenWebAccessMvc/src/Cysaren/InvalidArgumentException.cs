using System;

namespace Cysaren
{
    /// <summary>
    /// An argument that the called method cannot work with: missing, empty or of the wrong form.
    /// </summary>
    [Serializable]
    public class InvalidArgumentException : Exception
    {
        public InvalidArgumentException()
        {
        }

        public InvalidArgumentException(string pMessage)
            : base(pMessage)
        {
        }

        public InvalidArgumentException(string pMessage, Exception pInnerException)
            : base(pMessage, pInnerException)
        {
        }
    }
}
