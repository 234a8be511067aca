using System;

namespace Cysaren.WebAccessMvc.Classes
{
    /// <summary>
    /// An error that a page's script reported; it is stored as an error report like a server error.
    /// </summary>
    [Serializable]
    public class JavaScriptException : Exception
    {
        public JavaScriptException()
        {
        }

        public JavaScriptException(string pMessage)
            : base(pMessage)
        {
        }
    }
}
