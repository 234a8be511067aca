/*
 * Exposes AppModel.VersionNumber as a string to views; the class cannot be instantiated.
 */
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Helpers
{
    public sealed class HtmlAppInfo
    {
        public static string VersionNumber => AppModel.VersionNumber.ToString();

        private HtmlAppInfo() { }
    }
}
