/*
 * Resets the calling thread's Win32 last-error code to zero through a nested P/Invoke declaration
 * of kernel32's SetLastError.
 */
using System.Runtime.InteropServices;

namespace Cysaren.Windows.ErrorHandling
{
    public static class ErrorHandlingApi
    {
        public static void ResetLastError()
        {
            NativeMethods.SetLastError(0u);
        }

        static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "SetLastError", SetLastError = true)]
            internal static extern void SetLastError(uint pErrorCode);
        }
    }
}
