// Stand-in for the scanning server (SpaceObServer): its program SpaceObServer.exe and the switches the setup and the
// web app start it with.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace SpaceObServer
{
    static class Program
    {
        static readonly string[][] sDefaultGroups =
        {
            new[] { "Documents", "Text and office documents", "doc", "*.txt", "*.md", "*.doc", "*.docx", "*.odt", "*.pdf", "*.rtf", "*.xls", "*.xlsx", "*.ods", "*.ppt", "*.pptx", "*.csv" },
            new[] { "Images", "Pictures and drawings", "png", "*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp", "*.svg", "*.tif", "*.tiff", "*.ico" },
            new[] { "Audio", "Sound files", "mp3", "*.mp3", "*.wav", "*.ogg", "*.flac", "*.aac", "*.wma" },
            new[] { "Video", "Movies", "mp4", "*.mp4", "*.avi", "*.mkv", "*.mov", "*.wmv", "*.mpg" },
            new[] { "Archives", "Compressed files", "zip", "*.zip", "*.gz", "*.tar", "*.7z", "*.rar", "*.bz2", "*.xz" },
            new[] { "Programs", "Executables and libraries", "exe", "*.exe", "*.dll", "*.so", "*.msi", "*.sh", "*.bat" },
            new[] { "Source code", "Program sources", "cs", "*.cs", "*.c", "*.h", "*.cpp", "*.js", "*.py", "*.java", "*.html", "*.css", "*.xml", "*.json" }
        };

        static int Main(string[] pArgs)
        {
            string lSwitch = pArgs.Length > 0 ? pArgs[0].ToUpperInvariant() : "";
            switch (lSwitch)
            {
                // Registration here only writes or deletes a marker file in the data folder, while
                // the /regserver and /unregserver switches of a COM local server add and remove
                // its class entries in the Windows registry.
                case "/REGSERVER":
                    ScanStore.SetRegistered(true);
                    Console.WriteLine("SpaceObServer.Application registered ({0}).", ScanStore.DataDir);
                    return 0;
                case "/UNREGSERVER":
                    ScanStore.SetRegistered(false);
                    Console.WriteLine("SpaceObServer.Application unregistered.");
                    return 0;
                case "/SAVESETTINGS":
                    string lFile = Path.Combine(Application.ExecutingFolder, "GlobalOptions.config");
                    Version lVersion = typeof(Program).Assembly.GetName().Version;
                    new XElement("GlobalOptions",
                        new XAttribute("AppVersion", lVersion.Major + "." + lVersion.Minor),
                        new XElement("FileTypes", sDefaultGroups.Select(g => new XElement("Item",
                            new XElement("Caption", g[0]),
                            new XElement("Description", g[1]),
                            new XElement("ExtensionForIcon", g[2]),
                            new XElement("Patterns", g.Skip(3).Select(p => new XElement("Item", p)))))))
                        .Save(lFile);
                    Console.WriteLine("Settings written to {0}.", lFile);
                    return 0;
                case "/CONNECTIONSTRING":
                    string lValue = pArgs.Length > 1 ? string.Join(" ", pArgs.Skip(1)) : Console.IsInputRedirected ? Console.In.ReadLine() : null;
                    if (!string.IsNullOrWhiteSpace(lValue))
                        ScanStore.ConnectionString = lValue.Trim();
                    Console.WriteLine(ScanStore.ConnectionString);
                    return 0;
                case "/SCAN":
                    // What the scanning server's own program does to add a root: scans the folder to its end.
                    if (pArgs.Length < 2 || !ScanStore.StartScan(pArgs[1], null))
                    {
                        Console.Error.WriteLine("/SCAN needs an existing folder.");
                        return 1;
                    }
                    Root lRoot;
                    lock (ScanStore.Sync)
                        lRoot = ScanStore.Roots.First(r => r.Path == ScanStore.Normalize(pArgs[1]));
                    while (lRoot.State != "FINISHED")
                        Thread.Sleep(100);
                    lock (ScanStore.Sync)
                        Console.WriteLine("Root {0}: {1}", ScanStore.Roots.IndexOf(lRoot), lRoot.Path);
                    return 0;
                case "/REGISTER":
                case "/CHANGEKEYDIALOG":
                    Console.Error.WriteLine("No licence key can be entered here: this is the scanning-server stand-in.");
                    return 1;
                default:
                    Console.WriteLine("SpaceObServer stand-in {0}. Switches: /regserver, /unregserver, /SAVESETTINGS /NOGUI, /CONNECTIONSTRING [value], /SCAN <folder>, /Register, /CHANGEKEYDIALOG",
                        typeof(Program).Assembly.GetName().Version.ToString(2));
                    return lSwitch.Length == 0 ? 0 : 1;
            }
        }
    }
}
