/*
 * Integration tests of OleService against a running scanning server. Each test builds a folder
 * tree with fixed file sizes and has the server scan it. The scan is then read back through
 * OleService as a tree and as a paged details list, and a further test reads the global options
 * file the server writes. The sizes are big/one.bin 3000 and big/two.bin 1000, so the folder "big"
 * is 4000, plus middle.txt 500 and small.txt 100: 4600 bytes in 4 files, ordered big, middle.txt,
 * small.txt by size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Helpers;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using Xunit;

namespace Cysaren.Tests
{
    public class OleServiceTests
    {
        public OleServiceTests()
        {
            // xUnit builds a new instance for every test, so Init runs before each test and before
            // any OleService is created.
            TestEnvironment.Init();
        }

        // A folder tree of known sizes, scanned through the scanning server as its own GUI would add a root.
        internal static string ScannedFolder(string pName)
        {
            // Each test passes its own name, which gives it its own tree and its own scan root.
            string lFolder = TestEnvironment.NewFolder(pName);
            Directory.CreateDirectory(Path.Combine(lFolder, "big"));
            File.WriteAllBytes(Path.Combine(lFolder, "big", "one.bin"), new byte[3000]);
            File.WriteAllBytes(Path.Combine(lFolder, "big", "two.bin"), new byte[1000]);
            File.WriteAllBytes(Path.Combine(lFolder, "middle.txt"), new byte[500]);
            File.WriteAllBytes(Path.Combine(lFolder, "small.txt"), new byte[100]);
            // Scanning goes through the server's own automation object, which adds the folder as a
            // new root, not through OleService.
            var lServer = new SpaceObServer.Application();
            lServer.StartScan(lFolder);
            // Polls the last root, the one just added, every 50 ms for at most 100 tries, about 5
            // seconds, and returns whether or not the state reached FINISHED.
            for (int i = 0; i < 100 && (string)lServer.get_GetRootProperty(lServer.RootCount - 1, "ScanState") != "FINISHED"; i++)
                Thread.Sleep(50);
            return lFolder;
        }

        internal static Scan ScanOf(OleService pOleService, string pFolder)
        {
            // Roots are matched with SamePath rather than plain string equality; null comes back
            // when no root matches, which the tree test asserts against.
            for (int i = 0; i < pOleService.RootCount; i++)
            {
                Scan lScan = pOleService.GetScanByIndex(i);
                if (OleService.SamePath(lScan.DisplayPath.Value.ToString(), pFolder))
                    return lScan;
            }
            return null;
        }

        /// <summary>
        /// The column name is the enum member's name and the detail value is passed on as an sbyte.
        /// </summary>
        internal static InfoType Info(InfoTypes.Details pDetail) => new InfoType(pDetail.ToString(), null, false, (sbyte)pDetail);

        [Fact]
        public void TreeShowsTheRootAndItsChildrenLargestFirst()
        {
            string lFolder = ScannedFolder("tree");
            using (var lOleService = new OleService((AppUser)null, null))
            {
                Scan lScan = ScanOf(lOleService, lFolder);
                Assert.NotNull(lScan);
                // Only the size and file count columns are requested; 4600 is 3000 + 1000 + 500 +
                // 100, and the 4 files include the two inside "big".
                FolderData lRoot = lOleService.GetRootFolderByScan(lScan, false, false, new List<InfoType> { Info(InfoTypes.Details.Size), Info(InfoTypes.Details.Files) }, null, true);
                Assert.Equal(FolderDataBase.ItemTypes.Folder, lRoot.Type);
                Assert.Equal(4600L, lRoot.Size.PlainValue);
                Assert.Equal(4, lRoot.Files.PlainValue);

                // The two files at the top level come back alongside the folder, largest first:
                // big (4000), middle.txt (500), small.txt (100).
                IList<FolderData> lChildren = lOleService.GetSubFolders(lRoot.Id, FolderDataBase.ItemTypes.Folder, 10, false, false, null, null, true);
                Assert.Equal(new object[] { "big", "middle.txt", "small.txt" }, lChildren.Select(c => c.Name.Value).ToArray());
                Assert.Equal(FolderDataBase.ItemTypes.Folder, lChildren[0].Type);
                Assert.Equal(FolderDataBase.ItemTypes.File, lChildren[1].Type);
            }
        }

        [Fact]
        public void DetailsListIsPagedAndItsRowsCarryTheColumns()
        {
            string lFolder = ScannedFolder("details");
            using (var lOleService = new OleService((AppUser)null, null))
            {
                // A page size of 2 over three top-level entries gives two rows and a next token of
                // 2; passing that token back gives the last row and a null token, which marks the
                // end.
                TableIds lFirst = lOleService.GetTableIds(lFolder, AppModel.ListTypes.DetailsList, -1, null, 2);
                Assert.Equal(2, lFirst.TableDataRows.Count);
                Assert.Equal(2L, lFirst.NextToken);
                TableIds lSecond = lOleService.GetTableIds(lFolder, AppModel.ListTypes.DetailsList, -1, lFirst.NextToken, 2);
                Assert.Single(lSecond.TableDataRows);
                Assert.Null(lSecond.NextToken);

                List<TableDataRow> lRows = lFirst.TableDataRows.Concat(lSecond.TableDataRows).ToList();
                // The rows come back without columns, so the test adds Name then Size to each, and
                // GetTableDataRows fills them in place in that order: Columns[0] is the name and
                // Columns[1] the size.
                foreach (TableDataRow lRow in lRows)
                {
                    lRow.Columns.Add(new TableDataColumn { InfoType = Info(InfoTypes.Details.Name) });
                    lRow.Columns.Add(new TableDataColumn { InfoType = Info(InfoTypes.Details.Size) });
                }
                lOleService.GetTableDataRows(lRows, AppModel.ListTypes.DetailsList, null, true);
                Assert.Equal(new object[] { "big", "middle.txt", "small.txt" }, lRows.Select(r => r.Columns[0].Value).ToArray());
                Assert.Equal(new object[] { 4000L, 500L, 100L }, lRows.Select(r => r.Columns[1].PlainValue).ToArray());
                // The folder is typed "Folder" and both .txt files "TXT File".
                Assert.Equal(new[] { "Folder", "TXT File", "TXT File" }, lRows.Select(r => r.FileType).ToArray());
            }
        }

        [Fact]
        public void GlobalOptionsAreReadFromTheFileTheScanningServerWrites()
        {
            using (var lOleService = new OleService("Application_Start"))
            {
                // The file next to the server executable is deleted first, so a non-empty file
                // afterwards shows that ReadXml had the server write it again.
                string lFile = Path.Combine(Path.GetDirectoryName(lOleService.FullPathToSpaceObServerExe), "GlobalOptions.config");
                File.Delete(lFile);
                GlobalOptions.ReadXml(lOleService);
                Assert.True(new FileInfo(lFile).Length > 0);
                // The options must include an Images file group whose patterns contain *.png, must
                // accept their own AppVersion, and must refuse "6.9".
                Assert.Contains(GlobalOptions.Config.FileGroups, g => g.Caption == "Images" && g.Patterns.Contains("*.png"));
                Assert.True(GlobalOptions.AppVersionIsValid(GlobalOptions.Config.AppVersion));
                Assert.False(GlobalOptions.AppVersionIsValid("6.9"));
            }
        }
    }
}
