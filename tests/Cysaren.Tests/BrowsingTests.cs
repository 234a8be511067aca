/*
 * Drives the browsing controllers (tree, details, top files, extensions, users, charts, history
 * and home) for a signed-in user over one scanned folder, sFolder, and checks what they return.
 * SignIn keeps the FakeContext, so each controller made by Controller<T> works on the same
 * session. Rows asks TablesController for a list's row ids and adds one column per wanted detail.
 * The tab controllers then fill those columns through GetTableDataRows. The assertions expect a
 * folder "big" with two files, plus middle.txt and small.txt: four files and 4,600 bytes in all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Controllers;
using Cysaren.WebAccessMvc.Helpers;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using Newtonsoft.Json;
using Xunit;

namespace Cysaren.Tests
{
    // The browsing actions, called on a session that Session/CreateNewOleService built for anna (Normal role).
    public class BrowsingTests
    {
        /// <summary>
        /// Static, so the scanned folder is built once and shared by every test in this class.
        /// </summary>
        static readonly string sFolder = OleServiceTests.ScannedFolder("browse");
        FakeContext mContext;

        public BrowsingTests()
        {
            SessionTests.Database();
        }

        async Task<OleService> SignIn(string pName = "anna")
        {
            mContext = (await SessionTests.SignIn(pName)).Item2;
            // The OleService that sign-in stored in the session, which the browsing actions use.
            return (OleService)mContext.Session[Constants.OleServiceFromSession];
        }

        T Controller<T>() where T : Controller, new() => mContext.Controller(new T());

        /// <summary>
        /// These actions return JSON text in a ContentResult, not a JsonResult, so it is
        /// deserialized here.
        /// </summary>
        static T Json<T>(ActionResult pResult) => JsonConvert.DeserializeObject<T>(((ContentResult)pResult).Content);

        List<TableDataRow> Rows(AppModel.ListTypes pList, params InfoTypes.Details[] pColumns)
        {
            // Asks for the list's row ids for sFolder. Each row starts with only the columns added
            // below.
            List<TableDataRow> lRows = Json<TableIds>(Controller<TablesController>().GetTableIds(sFolder, pList, null, 50)).TableDataRows.ToList();
            foreach (TableDataRow lRow in lRows)
                foreach (InfoTypes.Details lColumn in pColumns)
                    lRow.Columns.Add(new TableDataColumn { InfoType = OleServiceTests.Info(lColumn) });
            return lRows;
        }

        List<string> TopFiles()
        {
            List<TableDataRow> lRows = Rows(AppModel.ListTypes.TopFilesList, InfoTypes.Details.Name);
            // Name is the only column asked for, so Columns[0] holds the file name.
            return Json<List<TableDataRow>>(Controller<TabTopController>().GetTableDataRows(lRows)).Select(r => (string)r.Columns[0].Value).ToList();
        }

        [Fact]
        public async Task TheTreeShowsTheScanItsChildrenAndTheViewSettings()
        {
            OleService lOleService = await SignIn();
            Scan lScan = OleServiceTests.ScanOf(lOleService, sFolder);
            var lTree = Controller<TreeViewController>();
            // Starting a scan takes the StartScans permission, which the Normal role lacks.
            Assert.Throws<UnauthorizedAccessException>(() => lTree.StartScan(sFolder, lScan.Index));

            // An unknown root (error 87) is skipped.
            var lUnknown = new Scan { Index = 99, DisplayPath = lScan.DisplayPath, ScanState = lScan.ScanState };
            var lRoots = (IList<FolderData>)((JsonResult)lTree.GetRootFolderByScan(new[] { lUnknown, lScan }, false, true, new List<InfoType> { OleServiceTests.Info(InfoTypes.Details.Size) }, InfoTypes.Details.Size, (int)AppModel.SizeUnit.Bytes, 0)).Data;
            // The unknown scan gives no root, so exactly one root is returned.
            FolderData lRoot = lRoots.Single();
            // With bytes as the unit and 0 decimals, the root's 4,600 bytes read "4,600 B".
            Assert.Equal("4,600 B", lRoot.Size.Value);

            // Queries again on every call, so later calls reflect the check state, unit, decimals
            // and view type set further down.
            Func<FolderData[]> lChildren = () => ((IList<FolderData>)((JsonResult)lTree.GetSubFolders(lRoot.Id, FolderDataBase.ItemTypes.Folder, 2, true, false)).Data).ToArray();
            FolderData[] lFirst = lChildren();
            // The count of 2 returns the first two children. GetFurtherSubfolders then continues
            // after the second one and returns small.txt.
            Assert.Equal(new object[] { "big", "middle.txt" }, lFirst.Select(c => c.Name.Value));
            var lRest = (IList<FolderData>)((JsonResult)lTree.GetFurtherSubfolders(lFirst[1].Id, FolderDataBase.ItemTypes.Folder, 2, true, false)).Data;
            Assert.Equal(new object[] { "small.txt" }, lRest.Select(c => c.Name.Value));

            var lInfo = (FolderData)((JsonResult)lTree.GetInfoTypesByRootFolderId(lRoot.Id, new List<InfoType> { OleServiceTests.Info(InfoTypes.Details.Files) })).Data;
            // The Files detail counts all four files below the root.
            Assert.Equal(4, lInfo.Files.PlainValue);
            Assert.True((bool)((JsonResult)lTree.ReloadRoots()).Data);

            lTree.SetCheckState(lFirst[0].Id, false);
            // The changed check state is stored and shows on the next query of the children.
            Assert.NotEqual(lFirst[0].CheckState, lChildren()[0].CheckState);
            lTree.SetSizeUnit((int)AppModel.SizeUnit.Kilobytes);
            lTree.SetDecimals(2);
            // After switching to kilobytes with two decimals, big's shape shows its size as 3.91
            // KB.
            Assert.Equal("3.91 KB", lChildren()[0].Shape.Value);
            lTree.SetViewType(InfoTypes.Details.Files);
            // In the Files view, the shape holds the file count: 2 for big and 1 for middle.txt.
            Assert.Equal(new object[] { "2", "1" }, lChildren().Select(c => c.Shape.Value));

            // A stored root that is gone (error 87) leaves the selection, and the others are still listed.
            ((List<Scan>)mContext.Session[Constants.VisibleRoots]).Insert(0, lUnknown);
            Assert.Equal(new[] { sFolder }, SelectedScans(lTree));
            // Listing the selection drops the gone root from the session, leaving one.
            Assert.Single((List<Scan>)mContext.Session[Constants.VisibleRoots]);
            lTree.RemoveRoot(sFolder);
            Assert.Empty(SelectedScans(lTree));
        }

        static string[] SelectedScans(TreeViewController pTree) =>
            ((IEnumerable<FolderData>)((JsonResult)pTree.GetAllSelectedScans(false, false, new List<InfoType>())).Data).Select(f => (string)f.DisplayPath.Value).ToArray();

        [Fact]
        public async Task TheListsShowTheScannedFilesAndAnnotations()
        {
            await SignIn();
            List<TableDataRow> lDetails = Rows(AppModel.ListTypes.DetailsList, InfoTypes.Details.Name, InfoTypes.Details.Annotation);
            // The annotation goes on the first row only, which is big.
            Controller<TabDetailsController>().SetAnnotations("keep", lDetails.Take(1).ToList());
            List<TableDataRow> lShown = Json<List<TableDataRow>>(Controller<TabDetailsController>().GetTableDataRows(lDetails));
            Assert.Equal(new object[] { "big", "middle.txt", "small.txt" }, lShown.Select(r => r.Columns[0].Value));
            // Rows without an annotation show an empty string, not null.
            Assert.Equal(new object[] { "keep", "", "" }, lShown.Select(r => r.Columns[1].Value));

            // All four files appear, with the two .bin files ahead of the .txt files.
            Assert.Equal(new[] { "one.bin", "two.bin", "middle.txt", "small.txt" }, TopFiles());
            List<TableDataRow> lExtensions = Json<List<TableDataRow>>(Controller<TabExtensionsController>().GetTableDataRows(Rows(AppModel.ListTypes.ExtensionsList, InfoTypes.Details.Name)));
            Assert.Equal(new object[] { ".bin", ".txt" }, lExtensions.Select(r => r.Columns[0].Value));
            List<TableDataRow> lUsers = Json<List<TableDataRow>>(Controller<TabUsersController>().GetTableDataRows(Rows(AppModel.ListTypes.UsersList, InfoTypes.Details.Name, InfoTypes.Details.Size)));
            // All files belong to the user running the tests, so the Users list has one row. Its
            // size is the full 4,600 bytes, as a long.
            Assert.Equal(new object[] { Environment.UserName }, lUsers.Select(r => r.Columns[0].Value));
            Assert.Equal(new object[] { 4600L }, lUsers.Select(r => r.Columns[1].PlainValue));
        }

        [Fact]
        public async Task ARestrictedUserSeesOnlyTheFilesItOwns()
        {
            var lWrapper = new FirebirdWrapper();
            Role lRestricted = lWrapper.GetRoleByName(FirebirdWrapper.BuildInRoles.Restricted);
            lRestricted.AdAccounts.Add(new AdAccount { Sid = "S-1-5-21-1004336348-1177238915-682003330-1002" });
            // Puts ben into the Restricted role. The finally block clears the role again, so later
            // sign-ins of ben are not restricted.
            lWrapper.InsertOrUpdateRoleAdAccountsAssoc(lRestricted);
            try
            {
                await SignIn("ben");
                // ben owns none of the scanned files, so the top files list is empty.
                Assert.Empty(TopFiles());
            }
            finally
            {
                lRestricted.AdAccounts.Clear();
                lWrapper.InsertOrUpdateRoleAdAccountsAssoc(lRestricted);
            }
        }

        [Fact]
        public async Task FiltersLimitTheListsUntilTheyAreReset()
        {
            await SignIn();
            // The extension row's Id is the value the filter takes.
            TableDataRow lTxt = Json<List<TableDataRow>>(Controller<TabExtensionsController>().GetTableDataRows(Rows(AppModel.ListTypes.ExtensionsList, InfoTypes.Details.Name))).Single(r => (string)r.Columns[0].Value == ".txt");
            Controller<TabExtensionsController>().SetFilterExtension(new List<FilterDto> { new FilterDto { Id = lTxt.Id } }, sFolder, false);
            // The filter keeps only the two .txt files.
            Assert.Equal(new[] { "middle.txt", "small.txt" }, TopFiles());
            Controller<TabExtensionsController>().ResetFilterExtension();
            // Resetting brings back all four files.
            Assert.Equal(4, TopFiles().Count);
        }

        [Fact]
        public async Task ChartsAreDrawnIntoTheUsersImageFolderAndBadDatesAreRefused()
        {
            await SignIn();
            // The id of the first details row, used as the chart's root.
            long lRootId = Rows(AppModel.ListTypes.DetailsList)[0].Id;
            var lImage = Json<ResponseImageData>(Controller<TabChartsController>().GetImageData(300, 400, lRootId, false, "treemap", "png", 0));
            // The image is written below Temp/Images under the signed-in user's name.
            Assert.StartsWith("Temp/Images/anna/", lImage.WebName);
            Assert.True(File.Exists(Path.Combine(AppModel.ApplicationRootPath, lImage.WebName)));

            // No chart type: the distribution falls back to the age of files.
            lImage = Json<ResponseImageData>(Controller<TabDistributionsController>().GetImageData(300, 400, lRootId, false, "png", null));
            Assert.True(File.Exists(Path.Combine(AppModel.ApplicationRootPath, lImage.WebName)));

            Controller<TabHistoryController>().GetImageData(300, 400, lRootId, "18.12.2026", "2026-12-18", false, false, false, false, true, false, false, "png", "historychart", false);
            // The refused dates make the history action set status 400 on the response.
            Assert.Equal(400, mContext.Response.StatusCode);
        }

        [Fact]
        public async Task TheHomePageShowsTheAccountAndRedirectsWithoutAService()
        {
            // What Application_Start reads: the licence, refused here.
            AppModel.LicenseManager = Cysaren.License.Validation.LicenseManagerFactory.CreateLicenseManager(Cysaren.License.Common.LicenseDocument.FromJson(Resources.Site.LicenseDocument), false);
            // Loads the licence information from the manager set above, before the home page reads
            // it.
            await AppModel.GetLicenseInformation();
            await SignIn();
            var lHome = Controller<HomeController>();
            var lView = (ViewResult)lHome.Index();
            // The Normal role's permissions, passed to the view through the ViewBag.
            Assert.Equal(PermissionsEnum.ShowAllData | PermissionsEnum.ShowTabUsers | PermissionsEnum.ShowTreeViewCheckBoxes, (PermissionsEnum)lView.ViewBag.Permissions);
            Assert.False((bool)lView.ViewBag.DisableCheckboxes);

            mContext.Session.Remove(Constants.OleServiceFromSession);
            // Without an OleService in the session, Index redirects to CreateNewOleService instead
            // of rendering.
            var lRedirect = (RedirectToRouteResult)lHome.Index();
            Assert.Equal("CreateNewOleService", lRedirect.RouteValues["action"]);
        }
    }
}
