// Stand-in for Windows' DISM.exe: "/online /Get-Features /English /Format:Table" and
// "/enable-feature /online /featurename:<name>", on the feature states kept in the file named by the setting
// DISM_STATE_FILE (default: features.txt beside this program, one "Name|State" a line).
using System;
using System.IO;
using System.Linq;

static class Program
{
    static string StateFile
    {
        get
        {
            string lFile = Environment.GetEnvironmentVariable("DISM_STATE_FILE");
            return string.IsNullOrEmpty(lFile) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "features.txt") : lFile;
        }
    }

    static int Main(string[] pArgs)
    {
        Console.WriteLine("Deployment Image Servicing and Management tool (stand-in)");
        Console.WriteLine();
        // Only /online is checked, anywhere among the arguments; real DISM also serves offline
        // images through /Image.
        if (!pArgs.Any(a => a.Equals("/online", StringComparison.OrdinalIgnoreCase)))
        {
            Console.WriteLine("Error: 87 - only /online is supported.");
            return 87;
        }
        string[][] lFeatures = File.ReadAllLines(StateFile).Where(l => l.Contains('|')).Select(l => l.Split('|').Select(p => p.Trim()).ToArray()).ToArray();
        if (pArgs.Any(a => a.Equals("/Get-Features", StringComparison.OrdinalIgnoreCase)))
        {
            int lWidth = Math.Max("Feature Name".Length, lFeatures.Max(f => f[0].Length));
            Console.WriteLine("{0} | State", "Feature Name".PadRight(lWidth));
            Console.WriteLine("{0} | {1}", new string('-', lWidth), new string('-', 8));
            foreach (string[] lFeature in lFeatures)
                Console.WriteLine("{0} | {1}", lFeature[0].PadRight(lWidth), lFeature[1]);
            Console.WriteLine();
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }
        string lName = pArgs.Where(a => a.StartsWith("/featurename:", StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring("/featurename:".Length)).FirstOrDefault();
        if (pArgs.Any(a => a.Equals("/enable-feature", StringComparison.OrdinalIgnoreCase)) && lName != null)
        {
            string[] lFeature = lFeatures.FirstOrDefault(f => f[0].Equals(lName, StringComparison.OrdinalIgnoreCase));
            if (lFeature == null)
            {
                Console.WriteLine("Error: 0x800f080c Feature name {0} is unknown.", lName);
                return unchecked((int)0x800f080c);
            }
            lFeature[1] = "Enabled";
            // Enabling just rewrites the state file, leaving out lines without '|', and never asks
            // for a restart, which real DISM may need.
            File.WriteAllLines(StateFile, lFeatures.Select(f => f[0] + "|" + f[1]));
            Console.WriteLine("Enabling feature(s)");
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }
        Console.WriteLine("Error: 87 - the option is not recognized.");
        return 87;
    }
}
