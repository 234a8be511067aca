// Stand-in for the scanning server (SpaceObServer): the scan database. Roots and their history points are kept in a
// text file in the data folder; the trees are read from the file system by a scan and shared by all instances.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SpaceObServer
{
    public class Node
    {
        public long Id;
        public string Path, Name, Owner = "", Permissions = "", LinkTarget = "";
        public bool IsFolder;
        public Node Parent;
        public List<Node> Children = new List<Node>();
        public long Size;
        public DateTime LastChange, LastAccess, Creation;
        public FileAttributes Attributes;
        public int Depth, Hardlinks = 1;
        public string Md5, Sha256;

        public string Extension
        {
            get { return IsFolder ? "" : System.IO.Path.GetExtension(Name).TrimStart('.').ToLowerInvariant(); }
        }

        public IEnumerable<Node> Files()
        {
            if (!IsFolder)
                yield return this;
            foreach (Node lChild in Children)
                foreach (Node lFile in lChild.Files())
                    yield return lFile;
        }
    }

    public class HistoryPoint
    {
        public DateTime Time;
        public long Size, Allocated;
        public int Files;
    }

    public class Root
    {
        public string Path;
        public List<HistoryPoint> History = new List<HistoryPoint>();
        public string State = "FINISHED";
        public int PercentDone = 1000000;
        public Node Tree;
        public DateTime LastScan
        {
            get { return History.Count > 0 ? History[History.Count - 1].Time : DateTime.MinValue; }
        }
    }

    public static class ScanStore
    {
        /// <summary>
        /// Allocated sizes assume a 4096-byte cluster on every volume. The real server reports the
        /// space each file actually takes on its own disk.
        /// </summary>
        public const int ClusterSize = 4096;
        public static readonly object Sync = new object();
        public static readonly List<Root> Roots = new List<Root>();
        static readonly Dictionary<long, Node> sNodes = new Dictionary<long, Node>();
        static readonly Dictionary<long, string> sAnnotations = new Dictionary<long, string>();
        static int sGeneration;
        static bool sLoaded;

        /// <summary>The stand-in's own folder (registration, connection string, client id): setting SPACEOBSERVER_DATA.</summary>
        public static string DataDir
        {
            get
            {
                string lDir = Environment.GetEnvironmentVariable("SPACEOBSERVER_DATA");
                if (string.IsNullOrEmpty(lDir))
                    lDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SpaceObServer");
                return lDir;
            }
        }

        static string DataFile(string pName)
        {
            return System.IO.Path.Combine(DataDir, pName);
        }

        public static bool IsRegistered
        {
            get { return File.Exists(DataFile("registered")); }
        }

        public static void SetRegistered(bool pRegistered)
        {
            if (pRegistered)
            {
                Directory.CreateDirectory(DataDir);
                File.WriteAllText(DataFile("registered"), DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
            }
            else if (IsRegistered)
                File.Delete(DataFile("registered"));
        }

        public static string ConnectionString
        {
            get
            {
                string lFile = DataFile("connection.txt");
                return File.Exists(lFile) ? File.ReadAllText(lFile).Trim() : "Data Source=" + DataDir;
            }
            set
            {
                Directory.CreateDirectory(DataDir);
                File.WriteAllText(DataFile("connection.txt"), value ?? "");
                lock (Sync)
                    sLoaded = false;
            }
        }

        /// <summary>The folder the connection string names as its data source: where the scans are kept.</summary>
        public static string ScanDir
        {
            // The stub treats the connection string's Data Source as a plain folder for its text
            // files. The real server uses the connection string to reach an SQL database, where it
            // keeps its scans.
            get
            {
                foreach (string lPart in ConnectionString.Split(';'))
                {
                    string[] lPair = lPart.Split(new[] { '=' }, 2);
                    if (lPair.Length == 2 && lPair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                        return lPair[1].Trim();
                }
                return null;
            }
        }

        public static bool IsConnected
        {
            get
            {
                try
                {
                    string lDir = ScanDir;
                    if (string.IsNullOrEmpty(lDir) || !System.IO.Path.IsPathRooted(lDir))
                        return false;
                    Directory.CreateDirectory(lDir);
                    string lProbe = System.IO.Path.Combine(lDir, ".probe");
                    File.WriteAllText(lProbe, "");
                    File.Delete(lProbe);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static string ClientId
        {
            get
            {
                string lFile = DataFile("clientid.txt");
                if (!File.Exists(lFile))
                {
                    Directory.CreateDirectory(DataDir);
                    File.WriteAllText(lFile, Guid.NewGuid().ToString("D"));
                }
                return File.ReadAllText(lFile).Trim();
            }
        }

        public static int Generation
        {
            get { return sGeneration; }
        }

        public static string Normalize(string pPath)
        {
            if (string.IsNullOrEmpty(pPath))
                return pPath;
            string lPath = System.IO.Path.GetFullPath(pPath.Replace('\\', '/').TrimEnd('*'));
            return lPath.Length > 1 ? lPath.TrimEnd('/') : lPath;
        }

        public static long IdOf(string pPath)
        {
            ulong lHash = 14695981039346656037UL;
            foreach (char lChar in pPath)
            {
                lHash ^= lChar;
                lHash *= 1099511628211UL;
            }
            long lId = (long)(lHash & 0x3FFFFFFFFFFFFFFFUL);
            return lId == 0 ? 1 : lId;
        }

        #region Roots file

        static string RootsFile
        {
            get { return System.IO.Path.Combine(ScanDir ?? DataDir, "roots.tsv"); }
        }

        public static void Load(bool pForce)
        {
            lock (Sync)
            {
                if (sLoaded && !pForce)
                    return;
                sLoaded = true;
                var lRead = new List<Root>();
                if (File.Exists(RootsFile))
                {
                    foreach (string lLine in File.ReadAllLines(RootsFile))
                    {
                        string[] lCells = lLine.Split('\t');
                        if (lCells[0] == "R" && lCells.Length > 1)
                            lRead.Add(new Root { Path = lCells[1] });
                        else if (lCells[0] == "H" && lCells.Length > 5)
                        {
                            Root lRoot = lRead.FirstOrDefault(r => r.Path == lCells[1]);
                            if (lRoot != null)
                                lRoot.History.Add(new HistoryPoint
                                {
                                    Time = DateTime.Parse(lCells[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                                    Size = long.Parse(lCells[3], CultureInfo.InvariantCulture),
                                    Allocated = long.Parse(lCells[4], CultureInfo.InvariantCulture),
                                    Files = int.Parse(lCells[5], CultureInfo.InvariantCulture)
                                });
                        }
                    }
                }
                // Keep what this process already holds (trees, running scans); roots stay in the order they were added.
                Roots.RemoveAll(r => r.State == "FINISHED" && !lRead.Any(n => n.Path == r.Path));
                foreach (Root lNew in lRead)
                {
                    Root lOld = Roots.FirstOrDefault(r => r.Path == lNew.Path);
                    if (lOld == null)
                        Roots.Add(lNew);
                    else if (lOld.State == "FINISHED")
                        lOld.History = lNew.History;
                }
                if (File.Exists(DataFile("annotations.tsv")))
                    foreach (string lLine in File.ReadAllLines(DataFile("annotations.tsv")))
                    {
                        string[] lCells = lLine.Split(new[] { '\t' }, 2);
                        if (lCells.Length == 2)
                            sAnnotations[long.Parse(lCells[0], CultureInfo.InvariantCulture)] = lCells[1];
                    }
            }
        }

        static void Save()
        {
            var lLines = new List<string>();
            foreach (Root lRoot in Roots)
            {
                lLines.Add("R\t" + lRoot.Path);
                foreach (HistoryPoint lPoint in lRoot.History)
                    lLines.Add(string.Format(CultureInfo.InvariantCulture, "H\t{0}\t{1:o}\t{2}\t{3}\t{4}", lRoot.Path, lPoint.Time, lPoint.Size, lPoint.Allocated, lPoint.Files));
            }
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(RootsFile));
            File.WriteAllLines(RootsFile, lLines);
        }

        #endregion

        #region Items

        public static Node GetNode(long pId)
        {
            lock (Sync)
            {
                foreach (Root lRoot in Roots)
                    EnsureTree(lRoot);
                Node lNode;
                return sNodes.TryGetValue(pId, out lNode) ? lNode : null;
            }
        }

        public static Node GetNode(string pPath)
        {
            string lPath = Normalize(pPath);
            lock (Sync)
            {
                Root lRoot = Roots.FirstOrDefault(r => lPath == r.Path || lPath.StartsWith(r.Path.TrimEnd('/') + "/", StringComparison.Ordinal));
                if (lRoot == null)
                    return null;
                EnsureTree(lRoot);
                Node lNode;
                return sNodes.TryGetValue(IdOf(lPath), out lNode) && lNode.Path == lPath ? lNode : null;
            }
        }

        public static Root RootOf(Node pNode)
        {
            while (pNode.Parent != null)
                pNode = pNode.Parent;
            lock (Sync)
                return Roots.FirstOrDefault(r => r.Path == pNode.Path);
        }

        public static string GetAnnotation(long pId)
        {
            lock (Sync)
            {
                string lText;
                return sAnnotations.TryGetValue(pId, out lText) ? lText : "";
            }
        }

        public static void SetAnnotation(long pId, string pText)
        {
            lock (Sync)
            {
                sAnnotations[pId] = pText ?? "";
                Directory.CreateDirectory(DataDir);
                File.WriteAllLines(DataFile("annotations.tsv"), sAnnotations.Select(a => a.Key.ToString(CultureInfo.InvariantCulture) + "\t" + a.Value.Replace('\n', ' ')));
            }
        }

        /// <summary>A root loaded from the file is read from the file system on first use (no history point).</summary>
        static void EnsureTree(Root pRoot)
        {
            if (pRoot.Tree == null && Directory.Exists(pRoot.Path))
                Publish(pRoot, Read(pRoot.Path, null, 0, null));
        }

        static void Publish(Root pRoot, Node pTree)
        {
            if (pRoot.Tree != null)
                foreach (Node lOld in Walk(pRoot.Tree))
                    sNodes.Remove(lOld.Id);
            pRoot.Tree = pTree;
            foreach (Node lNode in Walk(pTree))
                sNodes[lNode.Id] = lNode;
            Interlocked.Increment(ref sGeneration);
        }

        public static IEnumerable<Node> Walk(Node pNode)
        {
            yield return pNode;
            foreach (Node lChild in pNode.Children)
                foreach (Node lNode in Walk(lChild))
                    yield return lNode;
        }

        static Node Read(string pPath, Node pParent, int pDepth, Action pProgress)
        {
            var lInfo = new DirectoryInfo(pPath);
            bool lIsFolder = (File.GetAttributes(pPath) & FileAttributes.Directory) != 0;
            FileSystemInfo lEntry = lIsFolder ? (FileSystemInfo)lInfo : new FileInfo(pPath);
            var lNode = new Node
            {
                Id = IdOf(pPath),
                Path = pPath,
                Name = pParent == null ? pPath : lEntry.Name,
                IsFolder = lIsFolder,
                Parent = pParent,
                Depth = pDepth,
                Size = lIsFolder ? 0 : ((FileInfo)lEntry).Length,
                LastChange = lEntry.LastWriteTime,
                LastAccess = lEntry.LastAccessTime,
                Creation = lEntry.CreationTime,
                Attributes = lEntry.Attributes
            };
            try
            {
                var lUnix = Mono.Unix.UnixFileSystemInfo.GetFileSystemEntry(pPath);
                lNode.Owner = lUnix.OwnerUser.UserName;
                lNode.Permissions = lUnix.FileAccessPermissions.ToString();
                lNode.Hardlinks = (int)lUnix.LinkCount;
                if (lUnix.IsSymbolicLink)
                    lNode.LinkTarget = ((Mono.Unix.UnixSymbolicLinkInfo)lUnix).ContentsPath;
            }
            catch (Exception)
            {
                // Owner and permissions stay empty where the platform cannot tell them.
            }
            if (pProgress != null)
                pProgress();
            if (lIsFolder && (lEntry.Attributes & FileAttributes.ReparsePoint) == 0)
            {
                IEnumerable<string> lEntries;
                try
                {
                    lEntries = Directory.GetFileSystemEntries(pPath).OrderBy(e => e, StringComparer.Ordinal).ToList();
                }
                catch (Exception)
                {
                    lEntries = new string[0];
                }
                foreach (string lChildPath in lEntries)
                {
                    try
                    {
                        lNode.Children.Add(Read(lChildPath, lNode, pDepth + 1, pProgress));
                    }
                    catch (Exception)
                    {
                        // An entry that vanished or cannot be read is left out of the scan.
                    }
                }
            }
            return lNode;
        }

        static int Count(string pPath)
        {
            try
            {
                return 1 + Directory.EnumerateFileSystemEntries(pPath, "*", SearchOption.AllDirectories).Count();
            }
            catch (Exception)
            {
                return 1;
            }
        }

        #endregion

        /// <summary>Scans a folder in the background; a new folder becomes a root. Returns false for a missing folder.</summary>
        public static bool StartScan(string pPath, Action<string> pLog)
        {
            string lPath = Normalize(pPath);
            if (!Directory.Exists(lPath))
                return false;
            Root lRoot;
            lock (Sync)
            {
                Load(false);
                lRoot = Roots.FirstOrDefault(r => r.Path == lPath);
                if (lRoot == null)
                {
                    lRoot = new Root { Path = lPath };
                    Roots.Add(lRoot);
                    Save();
                }
                else if (lRoot.State.EndsWith("RUNNING", StringComparison.Ordinal))
                    return true;
                lRoot.State = lRoot.Tree == null && lRoot.History.Count == 0 ? "SCAN RUNNING" : "UPDATE SCAN RUNNING";
                lRoot.PercentDone = 0;
            }
            if (pLog != null)
                pLog("StartScan " + lPath);
            Task.Run(() =>
            {
                int lTotal = Math.Max(1, Count(lPath)), lDone = 0;
                Node lTree = null;
                try
                {
                    lTree = Read(lPath, null, 0, () => lRoot.PercentDone = (int)Math.Min(999999L, 1000000L * Interlocked.Increment(ref lDone) / lTotal));
                }
                finally
                {
                    lock (Sync)
                    {
                        if (lTree != null)
                        {
                            Publish(lRoot, lTree);
                            List<Node> lFiles = lTree.Files().ToList();
                            lRoot.History.Add(new HistoryPoint
                            {
                                Time = DateTime.Now,
                                Size = lFiles.Sum(f => f.Size),
                                Allocated = lFiles.Sum(f => Allocated(f.Size)),
                                Files = lFiles.Count
                            });
                            Save();
                        }
                        lRoot.PercentDone = 1000000;
                        lRoot.State = "FINISHED";
                    }
                    if (pLog != null)
                        pLog("Scan finished " + lPath);
                }
            });
            return true;
        }

        public static long Allocated(long pSize)
        {
            return (pSize + ClusterSize - 1) / ClusterSize * ClusterSize;
        }
    }
}
