using System;
using System.IO;

namespace Cysaren.IO
{
    public static class Paths
    {
        /// <summary>
        /// The product's folder below a special folder: {special folder}/Cysaren/{product}.
        /// </summary>
        public static string GetProductPath(Environment.SpecialFolder pSpecialFolder, string pProduct = null)
        {
            string lProduct = pProduct ?? CysarenUtilsCore.CoreObject.Product ?? AppDomain.CurrentDomain.FriendlyName;
            return Path.Combine(Environment.GetFolderPath(pSpecialFolder), "Cysaren", lProduct);
        }
    }

    /// <summary>
    /// A file name in a folder of its own under the temp folder; the file and folder go on Dispose.
    /// A name starting with a dot is taken as an extension and gets a random name.
    /// </summary>
    public sealed class TempFile : IDisposable
    {
        private readonly string m_Folder;

        public TempFile(string pNameOrExtension)
        {
            m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_Folder);
            FileName = pNameOrExtension.StartsWith(".", StringComparison.Ordinal)
                ? Path.GetRandomFileName() + pNameOrExtension
                : pNameOrExtension;
        }

        public string FileName { get; }

        public string FilePath
        {
            get { return Path.Combine(m_Folder, FileName); }
        }

        public void Dispose()
        {
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }
    }

    public static class Files
    {
        public static void SaveToTxtFile(string pText, string pPath)
        {
            File.WriteAllText(pPath, pText);
        }
    }
}
