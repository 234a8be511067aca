/*
 * The error numbers are static readonly fields rather than const, so they cannot be used as case
 * labels.
 */
namespace Cysaren.WebAccessMvc.Classes
{
    public static class Win32ErrorCodes
    {
        public static readonly int ERROR_INVALID_PARAMETER = 87;
        public static readonly int ERROR_CONNECTION_INVALID = 1229;
    }
}
