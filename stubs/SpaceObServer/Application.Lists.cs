// Stand-in for the scanning server (SpaceObServer): item information, the lists below RootDirectory, column captions
// and the list exports of the OLE object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SpaceObServer
{
    public partial class Application
    {
        class FileGroup
        {
            public string Caption, Description;
            public List<string> Patterns = new List<string>();
        }

        static readonly string[] sUnits = { "B", "KB", "MB", "GB", "TB" };
        const string cOtherGroup = "Other";

        #region Formatting

        CultureInfo Culture
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(Locale ?? "en");
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.InvariantCulture;
                }
            }
        }

        string FormatSize(long pBytes)
        {
            int lUnit = Array.FindIndex(sUnits, u => u.Equals(SizeUnit, StringComparison.OrdinalIgnoreCase));
            if (lUnit < 0)
                for (lUnit = 0; lUnit < sUnits.Length - 1 && Math.Abs(pBytes) >= Math.Pow(1024, lUnit + 1); lUnit++) { }
            double lValue = pBytes / Math.Pow(1024, lUnit);
            return lValue.ToString("N" + (lUnit == 0 ? 0 : Math.Max(0, Decimals)), Culture) + " " + sUnits[lUnit];
        }

        string FormatNumber(double pValue, int pDecimals)
        {
            return pValue.ToString("N" + pDecimals, Culture);
        }

        static string Hash(HashAlgorithm pAlgorithm, Node pFile)
        {
            using (pAlgorithm)
            using (FileStream lStream = File.OpenRead(pFile.Path))
                return BitConverter.ToString(pAlgorithm.ComputeHash(lStream)).Replace("-", "");
        }

        #endregion

        #region File groups of GlobalOptions.config

        static readonly object sGroupsLock = new object();
        static List<FileGroup> sGroups = new List<FileGroup>();
        static DateTime sGroupsRead;

        /// <summary>The file-type groups, read again only when GlobalOptions.config changes (GroupOf asks per file).</summary>
        List<FileGroup> FileGroups()
        {
            string lFile = Path.Combine(ExecutingFolder, "GlobalOptions.config");
            var lInfo = new FileInfo(lFile);
            if (!lInfo.Exists || lInfo.Length == 0)
                return new List<FileGroup>();
            lock (sGroupsLock)
            {
                if (lInfo.LastWriteTimeUtc == sGroupsRead)
                    return sGroups;
                var lGroups = new List<FileGroup>();
                var lDocument = new XmlDocument();
                lDocument.Load(lFile);
                foreach (XmlElement lItem in lDocument.SelectNodes("/GlobalOptions/FileTypes/Item"))
                {
                    var lGroup = new FileGroup
                    {
                        Caption = lItem.SelectSingleNode("Caption")?.InnerText ?? "",
                        Description = lItem.SelectSingleNode("Description")?.InnerText ?? ""
                    };
                    foreach (XmlNode lPattern in lItem.SelectNodes("Patterns/Item"))
                        lGroup.Patterns.Add(lPattern.InnerText);
                    lGroups.Add(lGroup);
                }
                sGroups = lGroups;
                sGroupsRead = lInfo.LastWriteTimeUtc;
                return lGroups;
            }
        }

        string GroupOf(Node pFile)
        {
            FileGroup lGroup = FileGroups().FirstOrDefault(g => g.Patterns.Any(p => NameMatches(pFile, p)));
            return lGroup == null ? cOtherGroup : lGroup.Caption;
        }

        static string ExtensionName(Node pFile)
        {
            return pFile.Extension.Length == 0 ? "(none)" : "." + pFile.Extension;
        }

        static string FileTypeText(Node pNode)
        {
            return pNode.IsFolder ? "Folder" : pNode.Extension.Length == 0 ? "File" : pNode.Extension.ToUpperInvariant() + " File";
        }

        #endregion

        #region Item information

        public void GetInformation(long pId, string pName, bool pPlain, out object pValue)
        {
            pValue = ItemInfo(NodeOf(pId), pName, pPlain);
        }

        long SizeChange(Node pNode, TimeSpan? pAge)
        {
            Root lRoot = pNode.Parent == null ? ScanStore.RootOf(pNode) : null;
            if (lRoot == null || lRoot.History.Count < 2)
                return 0;
            HistoryPoint lLast = lRoot.History[lRoot.History.Count - 1];
            HistoryPoint lBefore = pAge == null
                ? lRoot.History[lRoot.History.Count - 2]
                : lRoot.History.LastOrDefault(h => h.Time <= lLast.Time - pAge.Value) ?? lRoot.History[0];
            return lLast.Size - lBefore.Size;
        }

        object ItemInfo(Node pNode, string pName, bool pPlain)
        {
            Agg lAgg = Aggregate(pNode);
            switch (pName)
            {
                case "Name": return pNode.Name;
                case "DisplayPath": return pNode.Path;
                case "DisplayPathWithoutName": return Path.GetDirectoryName(pNode.Path) ?? "";
                case "Size":
                case "CDSize": return pPlain ? (object)lAgg.Size : FormatSize(lAgg.Size);
                case "Allocated": return pPlain ? (object)lAgg.Allocated : FormatSize(lAgg.Allocated);
                case "Percent":
                    long lParentSize = pNode.Parent == null ? lAgg.Size : Aggregate(pNode.Parent).Size;
                    double lPercent = lParentSize == 0 ? 0 : 100.0 * lAgg.Size / lParentSize;
                    return pPlain ? (object)lPercent : FormatNumber(lPercent, Decimals) + " %";
                case "Files": return pPlain ? (object)lAgg.Files : FormatNumber(lAgg.Files, 0);
                case "Folders": return pPlain ? (object)lAgg.Folders : FormatNumber(lAgg.Folders, 0);
                case "LastChange": return pPlain ? (object)pNode.LastChange : pNode.LastChange.ToString("g", Culture);
                case "LastAccess": return pPlain ? (object)pNode.LastAccess : pNode.LastAccess.ToString("g", Culture);
                case "CreationDate": return pPlain ? (object)pNode.Creation : pNode.Creation.ToString("g", Culture);
                case "CurrentDate": return pPlain ? (object)DateTime.Now : DateTime.Now.ToString("g", Culture);
                case "OfficeLastSaveDate": return pPlain ? null : "";
                case "Owner": return pNode.Owner;
                case "Attributes": return pPlain ? (object)(int)pNode.Attributes : pNode.Attributes.ToString();
                case "FileType": return FileTypeText(pNode);
                case "Extension": return pNode.Extension;
                // The stub gives a fixed compression rate of 0 % for every item. The real server
                // reports the actual rate for files that are stored compressed.
                case "CompressionRate": return pPlain ? (object)0.0 : FormatNumber(0, Decimals) + " %";
                case "Permissions": return pNode.Permissions;
                case "DirLevel": return pPlain ? (object)pNode.Depth : pNode.Depth.ToString(Culture);
                case "AverageFileSize":
                    long lAverage = lAgg.Files == 0 ? 0 : lAgg.Size / lAgg.Files;
                    return pPlain ? (object)lAverage : FormatSize(lAverage);
                case "Annotation": return ScanStore.GetAnnotation(pNode.Id);
                case "Hardlinks": return pPlain ? (object)pNode.Hardlinks : pNode.Hardlinks.ToString(Culture);
                // The stub always reports 0 alternate data streams. The real server counts the
                // NTFS streams of each file.
                case "ADS": return pPlain ? (object)0 : "0";
                case "MD5":
                    if (pNode.IsFolder) return "";
                    return pNode.Md5 ?? (pNode.Md5 = Hash(MD5.Create(), pNode));
                case "SHA256":
                    if (pNode.IsFolder) return "";
                    return pNode.Sha256 ?? (pNode.Sha256 = Hash(SHA256.Create(), pNode));
                case "UserFullName":
                case "UserComment": return UserInfo(pNode.Owner, pName == "UserFullName");
                case "SizeChange":
                case "SizeChangeLastWeek":
                case "SizeChangeLastMonth":
                    long lChange = SizeChange(pNode, pName == "SizeChange" ? (TimeSpan?)null : TimeSpan.FromDays(pName == "SizeChangeLastWeek" ? 7 : 30));
                    return pPlain ? (object)lChange : FormatSize(lChange);
                case "SizeChangePercent":
                    long lDelta = SizeChange(pNode, null), lBefore = lAgg.Size - lDelta;
                    double lChangePercent = lBefore == 0 ? 0 : 100.0 * lDelta / lBefore;
                    return pPlain ? (object)lChangePercent : FormatNumber(lChangePercent, Decimals) + " %";
                case "FilesChange":
                    Root lRoot = pNode.Parent == null ? ScanStore.RootOf(pNode) : null;
                    int lFilesChange = lRoot == null || lRoot.History.Count < 2 ? 0 : lRoot.History[lRoot.History.Count - 1].Files - lRoot.History[lRoot.History.Count - 2].Files;
                    return pPlain ? (object)lFilesChange : lFilesChange.ToString(Culture);
                case "PathLength": return pPlain ? (object)pNode.Path.Length : pNode.Path.Length.ToString(Culture);
                case "LinkTarget": return pNode.LinkTarget;
                // The stub always reports that permissions are inherited. The real server reads
                // this from each item's access control list.
                case "InheritPermissions": return pPlain ? (object)true : "Yes";
                case "OwnPermissions": return pNode.Permissions;
                case "TitleOfScan": return ScanStore.RootOf(pNode)?.Path ?? "";
                case "Version":
                case "Error":
                case "Cost":
                case "Title":
                // These columns are always empty in the stub. The real server fills the Office
                // ones from a document's properties.
                case "OfficeAuthor": return "";
                default: throw Fail(cErrorInvalidParameter, "Unknown information " + pName + ".");
            }
        }

        static string UserInfo(string pUser, bool pFullName)
        {
            try
            {
                string lGecos = new Mono.Unix.UnixUserInfo(pUser).RealName ?? "";
                string[] lParts = lGecos.Split(',');
                return pFullName ? lParts[0] : string.Join(",", lParts.Skip(1)).Trim(',');
            }
            catch (Exception)
            {
                return "";
            }
        }

        public void GetColumnDisplayName(string pName, out string pCaption)
        {
            switch (pName)
            {
                case "DisplayPath": pCaption = "Path"; break;
                case "DisplayPathWithoutName": pCaption = "Folder"; break;
                case "CDSize": pCaption = "Size"; break;
                case "ADS": pCaption = "Alternate Data Streams"; break;
                case "MD5":
                case "SHA256": pCaption = pName + " Hash"; break;
                default: pCaption = Regex.Replace(pName, "(?<=[a-z])(?=[A-Z])", " "); break;
            }
        }

        public void GetIsColumnExpensive(string pName, out bool pExpensive)
        {
            pExpensive = pName == "MD5" || pName == "SHA256";
        }

        #endregion

        #region Lists

        Node CurrentRoot()
        {
            Node lNode = mRootDirectory == null ? null : ScanStore.GetNode(mRootDirectory);
            if (lNode == null)
                throw Fail(cErrorInvalidParameter, "RootDirectory is not set to a scanned path.");
            return lNode;
        }

        List<long> ListIds(string pListType, long pParentId)
        {
            Node lRoot = CurrentRoot();
            List<Node> lFiles = lRoot.Files().Where(FileVisible).ToList();
            var lRows = new Dictionary<long, Row>();
            List<long> lIds;
            switch (pListType)
            {
                case "DetailsList":
                    lIds = (lRoot.IsFolder ? SortedChildren(lRoot) : new List<Node> { lRoot }).Select(n => n.Id).ToList();
                    break;
                case "TopFilesList":
                    lIds = lFiles.OrderByDescending(f => f.Size).ThenBy(f => f.Path).Select(f => f.Id).ToList();
                    break;
                case "ExtensionsList":
                    bool lGrouped = BoolOption("GroupExtensionsByFileType");
                    foreach (IGrouping<string, Node> lExtension in lFiles.GroupBy(ExtensionName))
                    {
                        long lId = ScanStore.IdOf("ext:" + lExtension.Key);
                        lRows[lId] = new Row { Name = lExtension.Key, Description = FileTypeText(lExtension.First()), Files = lExtension.ToList() };
                        if (!lGrouped)
                            continue;
                        string lCaption = GroupOf(lExtension.First());
                        long lGroupId = ScanStore.IdOf("group:" + lCaption);
                        Row lGroup;
                        if (!lRows.TryGetValue(lGroupId, out lGroup))
                        {
                            FileGroup lFileGroup = FileGroups().FirstOrDefault(g => g.Caption == lCaption);
                            lRows[lGroupId] = lGroup = new Row { Name = lCaption, Description = lFileGroup == null ? "" : lFileGroup.Description };
                        }
                        lGroup.Files.AddRange(lExtension);
                        lGroup.Children.Add(lId);
                    }
                    lIds = lRows.Where(r => lGrouped ? r.Value.Children.Count > 0 : true).OrderByDescending(r => r.Value.Files.Sum(f => f.Size)).Select(r => r.Key).ToList();
                    break;
                case "UsersList":
                    foreach (IGrouping<string, Node> lOwner in lFiles.GroupBy(f => f.Owner))
                        lRows[ScanStore.IdOf("user:" + lOwner.Key)] = new Row { Name = lOwner.Key, Files = lOwner.ToList() };
                    lIds = lRows.OrderByDescending(r => r.Value.Files.Sum(f => f.Size)).Select(r => r.Key).ToList();
                    break;
                case "DupfilesList":
                    foreach (IGrouping<long, Node> lSameSize in lFiles.Where(f => f.Size > 0).GroupBy(f => f.Size).Where(g => g.Count() > 1))
                        foreach (IGrouping<string, Node> lSame in lSameSize.GroupBy(f => f.Md5 ?? (f.Md5 = Hash(MD5.Create(), f))).Where(g => g.Count() > 1))
                            lRows[ScanStore.IdOf("dup:" + lSame.Key)] = new Row { Name = lSame.First().Name, Files = lSame.ToList(), Children = lSame.Select(f => f.Id).ToList() };
                    lIds = lRows.OrderByDescending(r => r.Value.Files.Sum(f => f.Size)).Select(r => r.Key).ToList();
                    break;
                default:
                    throw Fail(cErrorInvalidParameter, "Unknown list " + pListType + ".");
            }
            lock (this)
                mRows[pListType] = lRows;
            if (pParentId == -1)
                return lIds;
            Row lParent;
            if (!lRows.TryGetValue(pParentId, out lParent))
                throw Fail(cErrorInvalidParameter, "Unknown row " + pParentId + " of " + pListType + ".");
            return lParent.Children;
        }

        public string GetListIDs(string pListType, long pParentId, ref object pStartToken, int pPageSize, out object pNextToken)
        {
            List<long> lIds = ListIds(pListType, pParentId);
            int lStart = pStartToken == null ? 0 : (int)Convert.ToInt64(pStartToken, CultureInfo.InvariantCulture);
            int lCount = pPageSize > 0 ? pPageSize : lIds.Count;
            List<long> lPage = lIds.Skip(lStart).Take(lCount).ToList();
            pNextToken = lStart + lCount < lIds.Count ? (object)(long)(lStart + lCount) : "";
            Log(string.Format(CultureInfo.InvariantCulture, "GetListIDs {0} parent {1} under {2}: {3} of {4} rows from {5}", pListType, pParentId, mRootDirectory, lPage.Count, lIds.Count, lStart));
            return "{\"Ids\":[" + string.Join(",", lPage.Select(i => i.ToString(CultureInfo.InvariantCulture))) + "]}";
        }

        public object GetListInformation(long pRowId, string pListType, ref object pColumn, bool pPlain)
        {
            string lColumn = Convert.ToString(pColumn, CultureInfo.InvariantCulture);
            Row lRow = null;
            lock (this)
            {
                Dictionary<long, Row> lRows;
                if (mRows.TryGetValue(pListType, out lRows))
                    lRows.TryGetValue(pRowId, out lRow);
            }
            if (lRow == null)
                return ItemInfo(NodeOf(pRowId), lColumn, pPlain);
            long lSize = lRow.Files.Sum(f => f.Size), lAllocated = lRow.Files.Sum(f => ScanStore.Allocated(f.Size));
            switch (lColumn)
            {
                case "Name": return lRow.Name;
                case "Description": return lRow.Description ?? "";
                case "Size": return pPlain ? (object)lSize : FormatSize(lSize);
                case "Allocated": return pPlain ? (object)lAllocated : FormatSize(lAllocated);
                case "Files": return pPlain ? (object)lRow.Files.Count : FormatNumber(lRow.Files.Count, 0);
                case "Percent":
                    long lTotal = Aggregate(CurrentRoot()).Size;
                    double lPercent = lTotal == 0 ? 0 : 100.0 * lSize / lTotal;
                    return pPlain ? (object)lPercent : FormatNumber(lPercent, Decimals) + " %";
                case "SizeChange": return pPlain ? (object)0L : FormatSize(0);
                case "UserFullName":
                case "UserComment": return UserInfo(lRow.Name, lColumn == "UserFullName");
                case "Hardlinks": return pPlain ? (object)lRow.Files.Count : lRow.Files.Count.ToString(Culture);
                default:
                    // A duplicate group shows its first file's details.
                    return lRow.Files.Count > 0 ? ItemInfo(lRow.Files[0], lColumn, pPlain) : "";
            }
        }

        #endregion

        #region Exports

        public void set_ListColumnVisible(string pExportType, string pName, bool pVisible)
        {
            lock (this)
                mColumnVisible[pExportType + "|" + pName] = pVisible;
        }

        void WriteDetails(string pFile, string pSeparator, bool pHeader, bool pUnit)
        {
            string[] lColumns = { "Name", "Size", "Allocated", "Files", "Folders", "LastChange", "Owner" };
            var lText = new StringBuilder();
            if (pHeader)
                lText.AppendLine(string.Join(pSeparator, lColumns.Select(c => { string lCaption; GetColumnDisplayName(c, out lCaption); return lCaption; })));
            foreach (long lId in ListIds("DetailsList", -1))
                lText.AppendLine(string.Join(pSeparator, lColumns.Select(c => Convert.ToString(ItemInfo(ScanStore.GetNode(lId), c, !pUnit), CultureInfo.InvariantCulture))));
            File.WriteAllText(pFile.Replace('\\', '/'), lText.ToString());
        }

        public void CSVExport(string pFile, bool pAll, bool pHeader, bool pUnit, bool p4)
        {
            WriteDetails(pFile, ";", pHeader, pUnit);
        }

        public void TextExport(string pFile, bool pAll, bool pHeader, bool pUnit, bool p4)
        {
            WriteDetails(pFile, "\t", pHeader, pUnit);
        }

        public void ListExport(string pFile, string pListType, bool p1, bool p2, bool p3, bool p4)
        {
            throw new NotSupportedException("The scanning-server stand-in writes no list export files.");
        }

        public void ExcelExport(string pFile, string pSheet, bool pAll, bool pHeader, bool pUnit, bool p5, object p6)
        {
            throw new NotSupportedException("The scanning-server stand-in writes no Excel files.");
        }

        public void PDFExport(string pFile, bool pAll, bool pHeader, bool pUnit, object p4)
        {
            throw new NotSupportedException("The scanning-server stand-in writes no PDF files.");
        }

        #endregion
    }
}
