using System;

namespace Cysaren
{
    /// <summary>
    /// The product data shared by the error reporting: name, version and mail address of the running product.
    /// </summary>
    public static class CysarenUtilsCore
    {
        public static CysarenUtilsCoreObject CoreObject { get; } = new CysarenUtilsCoreObject();

        /// <summary>
        /// True when the process runs without a user session (a service or a web server worker).
        /// </summary>
        public static bool IsService
        {
            get { return !Environment.UserInteractive; }
        }

        /// <summary>
        /// Completes the product data: the short version and the support mail address follow from what the caller set.
        /// </summary>
        public static void Initialize()
        {
            if (CoreObject.Version == null)
            {
                CoreObject.Version = new Version(1, 0);
            }

            if (CoreObject.ProductMailAddress == null)
            {
                CoreObject.ProductMailAddress = "support@vendor.example";
            }
        }
    }

    public class CysarenUtilsCoreObject
    {
        public string Product { get; set; }

        public string ProductVarName { get; set; }

        public Version Version { get; set; }

        public string VersionShort
        {
            get { return Version == null ? string.Empty : Version.ToString(2); }
        }

        public int ArticleNumber { get; set; }

        public string ProductType { get; set; } = "Server";

        public string ProductMailAddress { get; set; }
    }
}
