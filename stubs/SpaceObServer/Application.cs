// Stand-in for the scanning server (SpaceObServer): the OLE automation object SpaceObServer.Application.
// It answers from trees read off real folders (ScanStore); each instance keeps its own options, filters and lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SpaceObServer
{
    public partial class Application : IApplication, IHasErrorCode
    {
        const int cRegDbClassNotReg = unchecked((int)0x80040154);
        const int cErrorInvalidParameter = 87;

        class Agg
        {
            public long Size, Allocated;
            public int Files, Folders;
        }

        class Row
        {
            public string Name, Description;
            public List<Node> Files = new List<Node>();
            public List<long> Children = new List<long>();
        }

        readonly Dictionary<string, string> mOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<long, bool> mCheckStates = new Dictionary<long, bool>();
        readonly Dictionary<Node, Agg> mAggs = new Dictionary<Node, Agg>();
        readonly Dictionary<string, Dictionary<long, Row>> mRows = new Dictionary<string, Dictionary<long, Row>>();
        readonly Dictionary<string, bool> mColumnVisible = new Dictionary<string, bool>();
        int mLastError, mGeneration = -1;
        string mRootDirectory, mSortBy = "Size", mFilterKey = "";
        List<string> mExtensionFilter = new List<string> { "*" };

        public Application()
        {
            if (!ScanStore.IsRegistered)
                throw new COMException("Class not registered: run SpaceObServer.exe /regserver.", cRegDbClassNotReg);
            ScanStore.Load(false);
            Filter = new Filter();
            Decimals = 1;
            Locale = "en";
            SizeUnit = "Auto";
            HistoryIntervalBegin = "";
            HistoryIntervalEnd = "";
        }

        #region Error code

        public int GetLastErrorCode() { return mLastError; }

        public void ResetErrorCode() { mLastError = 0; }

        COMException Fail(int pCode, string pMessage)
        {
            mLastError = pCode;
            return new COMException(pMessage, unchecked((int)0x80070000) | pCode);
        }

        Node NodeOf(long pId)
        {
            Node lNode = ScanStore.GetNode(pId);
            if (lNode == null)
                throw Fail(cErrorInvalidParameter, "Unknown item id " + pId + ".");
            return lNode;
        }

        Root RootAt(int pIndex)
        {
            lock (ScanStore.Sync)
            {
                if (pIndex < 0 || pIndex >= ScanStore.Roots.Count)
                    throw Fail(cErrorInvalidParameter, "Unknown root index " + pIndex + ".");
                return ScanStore.Roots[pIndex];
            }
        }

        #endregion

        #region Properties and options

        public bool Visible { get; set; }
        public bool HideEmptyFolders { get; set; }
        public Filter Filter { get; private set; }
        public int Decimals { get; set; }
        public string Locale { get; set; }
        public string SizeUnit { get; set; }
        public string HistoryIntervalBegin { get; set; }
        public string HistoryIntervalEnd { get; set; }
        public string AuthentificatedUser { get; private set; }

        public string SortBy
        {
            set { mSortBy = value; }
        }

        public string ConnectionString
        {
            get { return ScanStore.ConnectionString; }
            set { ScanStore.ConnectionString = value; }
        }

        public void SetOption(string pName, string pValue)
        {
            lock (this)
                mOptions[pName] = pValue;
        }

        string Option(string pName)
        {
            lock (this)
            {
                string lValue;
                return mOptions.TryGetValue(pName, out lValue) ? lValue : null;
            }
        }

        bool BoolOption(string pName)
        {
            bool lValue;
            return bool.TryParse(Option(pName), out lValue) && lValue;
        }

        public void GetOption(string pName, out object pValue)
        {
            switch (pName)
            {
                case "IsConnected": pValue = ScanStore.IsConnected; break;
                case "ShowDetailsPlain":
                case "ChartShowGrid": pValue = BoolOption(pName); break;
                case "TreeMapAdditionalOptions":
                    int lInt;
                    pValue = int.TryParse(Option(pName), NumberStyles.Integer, CultureInfo.InvariantCulture, out lInt) ? lInt : 0;
                    break;
                case "ExecutingFilePath": pValue = ExecutingFolder; break;
                case "ClientID": pValue = ScanStore.ClientId; break;
                default: pValue = Option(pName) ?? ""; break;
            }
        }

        /// <summary>The folder of SpaceObServer.exe, with a trailing separator.</summary>
        public static string ExecutingFolder
        {
            get
            {
                string lFile = new Uri(typeof(Application).Assembly.CodeBase).LocalPath;
                return Path.GetDirectoryName(lFile) + Path.DirectorySeparatorChar;
            }
        }

        public void GetVersion(out object pVersion)
        {
            pVersion = typeof(Application).Assembly.GetName().Version.ToString();
        }

        public void SetAuthentificatedUser(string pAccount)
        {
            AuthentificatedUser = pAccount;
        }

        void Log(string pLine)
        {
            string lFile = Option("DebugLogFile");
            if (string.IsNullOrEmpty(lFile))
                return;
            try
            {
                lock (ScanStore.Sync)
                    File.AppendAllText(lFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + pLine + Environment.NewLine);
            }
            catch (IOException)
            {
                // A log that cannot be written is skipped.
            }
        }

        #endregion

        #region Roots

        public int RootCount
        {
            get { lock (ScanStore.Sync) return ScanStore.Roots.Count; }
        }

        public string get_RootPaths(int pIndex)
        {
            return RootAt(pIndex).Path;
        }

        public object get_GetRootProperty(int pIndex, string pName)
        {
            Root lRoot = RootAt(pIndex);
            switch (pName)
            {
                case "ScanState": return lRoot.State;
                case "ScanPercentDone": return lRoot.PercentDone;
                case "LastScan": return lRoot.LastScan;
                case "DisplayName": return Path.GetFileName(lRoot.Path) is string lName && lName.Length > 0 ? lName : lRoot.Path;
                case "HistoryIntervalBegin": return lRoot.History.Count > 0 ? lRoot.History[0].Time : DateTime.Now;
                case "HistoryIntervalEnd": return lRoot.History.Count > 0 ? lRoot.LastScan : DateTime.Now;
                case "Filtered": return FilterActive;
                case "CollectACLs": return false;
                default: throw Fail(cErrorInvalidParameter, "Unknown root property " + pName + ".");
            }
        }

        public void ReloadRoots()
        {
            ScanStore.Load(true);
        }

        public void StartScan(string pPath)
        {
            if (!ScanStore.StartScan(pPath, Log))
                throw Fail(3, "The folder " + pPath + " does not exist.");
        }

        public string RootDirectory
        {
            get { return mRootDirectory; }
            set
            {
                Node lNode = ScanStore.GetNode(value);
                if (lNode == null)
                    throw Fail(cErrorInvalidParameter, "The path " + value + " is not part of a scan.");
                mRootDirectory = lNode.Path;
            }
        }

        #endregion

        #region Filters and aggregates

        bool FilterActive
        {
            get { return Filter.IncludeUserNamePattern != null || !string.IsNullOrEmpty(Filter.IncludePattern) || !(mExtensionFilter.Count == 1 && mExtensionFilter[0] == "*") || !string.IsNullOrEmpty(Option("LimitToUser")); }
        }

        public void SetExtensionGroupFilter(string pJson)
        {
            var lPatterns = new List<string>();
            foreach (Match lMatch in Regex.Matches(pJson ?? "", "\"((?:[^\"\\\\]|\\\\.)*)\""))
                lPatterns.Add(Regex.Unescape(lMatch.Groups[1].Value));
            lock (this)
                mExtensionFilter = lPatterns.Count == 0 ? new List<string> { "*" } : lPatterns;
        }

        static bool Like(string pText, string pPattern)
        {
            return Regex.IsMatch(pText, "^" + Regex.Escape(pPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        static bool NameMatches(Node pFile, string pPattern)
        {
            // "*." stands for files without an extension.
            return pPattern == "*." ? pFile.Extension.Length == 0 : Like(pFile.Name, pPattern);
        }

        bool FileVisible(Node pFile)
        {
            string lLimit = Option("LimitToUser");
            if (!string.IsNullOrEmpty(lLimit) && !pFile.Owner.Equals(lLimit, StringComparison.OrdinalIgnoreCase))
                return false;
            var lResults = new List<bool>();
            if (Filter.IncludeUserNamePattern != null)
                lResults.Add(Filter.IncludeUserNamePattern.Split(';').Any(u => u.Length > 0 && Like(pFile.Owner, u)));
            if (!string.IsNullOrEmpty(Filter.IncludePattern))
                lResults.Add(Filter.IncludePattern.Split(';').Any(p => p.Length > 0 && NameMatches(pFile, p)));
            if (!(mExtensionFilter.Count == 1 && mExtensionFilter[0] == "*"))
                lResults.Add(mExtensionFilter.Any(p => p.StartsWith("*", StringComparison.Ordinal) ? NameMatches(pFile, p) : GroupOf(pFile) == p));
            if (lResults.Count == 0)
                return true;
            return Filter.MatchAllFilters ? lResults.All(r => r) : lResults.Any(r => r);
        }

        /// <summary>Sizes and counts of the visible files below a node, cached until a filter or a scan changes.</summary>
        Agg Aggregate(Node pNode)
        {
            lock (this)
            {
                string lKey = (Filter.IncludeUserNamePattern ?? "\0") + "|" + Filter.IncludePattern + "|" + Filter.MatchAllFilters + "|" + string.Join(",", mExtensionFilter) + "|" + Option("LimitToUser");
                if (lKey != mFilterKey || mGeneration != ScanStore.Generation)
                {
                    mAggs.Clear();
                    mFilterKey = lKey;
                    mGeneration = ScanStore.Generation;
                }
                Agg lAgg;
                if (mAggs.TryGetValue(pNode, out lAgg))
                    return lAgg;
                lAgg = new Agg();
                if (!pNode.IsFolder)
                {
                    if (FileVisible(pNode))
                    {
                        lAgg.Size = pNode.Size;
                        lAgg.Allocated = ScanStore.Allocated(pNode.Size);
                        lAgg.Files = 1;
                    }
                }
                else
                    foreach (Node lChild in pNode.Children)
                    {
                        Agg lSub = Aggregate(lChild);
                        lAgg.Size += lSub.Size;
                        lAgg.Allocated += lSub.Allocated;
                        lAgg.Files += lSub.Files;
                        lAgg.Folders += lSub.Folders + (lChild.IsFolder && IsShown(lChild) ? 1 : 0);
                    }
                mAggs[pNode] = lAgg;
                return lAgg;
            }
        }

        bool IsShown(Node pNode)
        {
            if (!pNode.IsFolder)
                return FileVisible(pNode);
            return !HideEmptyFolders || Aggregate(pNode).Files > 0;
        }

        List<Node> SortedChildren(Node pNode)
        {
            IEnumerable<Node> lChildren = pNode.Children.Where(IsShown);
            switch (mSortBy)
            {
                case "Files": return lChildren.OrderByDescending(c => Aggregate(c).Files).ThenBy(c => c.Name).ToList();
                case "Folders": return lChildren.OrderByDescending(c => Aggregate(c).Folders).ThenBy(c => c.Name).ToList();
                case "NameDetail": return lChildren.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
                default: return lChildren.OrderByDescending(c => Aggregate(c).Size).ThenBy(c => c.Name).ToList();
            }
        }

        #endregion

        #region Tree

        public long GetIdByPath(string pPath)
        {
            Node lNode = ScanStore.GetNode(pPath);
            if (lNode == null)
                throw Fail(cErrorInvalidParameter, "The path " + pPath + " is not part of a scan.");
            return lNode.Id;
        }

        /// <summary>The first child of an item, 0 for none.</summary>
        public long this[long pParentId]
        {
            get
            {
                List<Node> lChildren = SortedChildren(NodeOf(pParentId));
                return lChildren.Count > 0 ? lChildren[0].Id : 0;
            }
        }

        public long get_NextSiblingID(long pId)
        {
            Node lNode = NodeOf(pId);
            if (lNode.Parent == null)
                return 0;
            List<Node> lSiblings = SortedChildren(lNode.Parent);
            int lIndex = lSiblings.IndexOf(lNode);
            return lIndex >= 0 && lIndex + 1 < lSiblings.Count ? lSiblings[lIndex + 1].Id : 0;
        }

        public bool IsFolder(long pId)
        {
            return NodeOf(pId).IsFolder;
        }

        /// <summary>
        /// ExpandToLevel ignores its level and does nothing in this stub, so no tree is expanded,
        /// unlike the real application, where it expands the tree to that level.
        /// </summary>
        public void ExpandToLevel(sbyte pLevel) { }

        public void ExpandToSize(int pSize) { }

        public void GetCheckState(long pId, out object pState)
        {
            Node lNode = NodeOf(pId);
            bool lChecked = Checked(lNode);
            lock (this)
            {
                bool lMixed = lNode.IsFolder && mCheckStates.Any(s => s.Value != lChecked && IsBelow(ScanStore.GetNode(s.Key), lNode));
                pState = lMixed ? 4 : lChecked ? 2 : 3;
            }
        }

        static bool IsBelow(Node pNode, Node pAncestor)
        {
            for (Node lNode = pNode == null ? null : pNode.Parent; lNode != null; lNode = lNode.Parent)
                if (lNode == pAncestor)
                    return true;
            return false;
        }

        bool Checked(Node pNode)
        {
            lock (this)
            {
                for (Node lNode = pNode; lNode != null; lNode = lNode.Parent)
                {
                    bool lState;
                    if (mCheckStates.TryGetValue(lNode.Id, out lState))
                        return lState;
                }
                return true;
            }
        }

        public void SetCheckState(long pId, bool pChecked)
        {
            Node lNode = NodeOf(pId);
            lock (this)
            {
                foreach (Node lBelow in ScanStore.Walk(lNode))
                    mCheckStates.Remove(lBelow.Id);
                mCheckStates[pId] = pChecked;
            }
        }

        public void UpdateAnnotation(long pId, string pText)
        {
            NodeOf(pId);
            ScanStore.SetAnnotation(pId, pText);
        }

        #endregion
    }
}
