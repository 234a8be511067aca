using System;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    /// <summary>
    /// Thrown on purpose (Ctrl+Shift+Alt+E in a setup dialog) to try the error reporting.
    /// </summary>
    [Serializable]
    public class TestException : Exception
    {
        public TestException()
            : base("Test of the error reporting.")
        {
        }
    }
}
