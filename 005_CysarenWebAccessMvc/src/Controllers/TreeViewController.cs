/*
 * Tree-view actions answer with JSON and hand nearly all work to a per-session OleService that
 * GetOleServiceFromSession fetches. The session also keeps a list of visible scans under
 * Constants.VisibleRoots. GetRootFolderByScan merges into that list, GetAllSelectedScans rebuilds
 * roots from it, and RemoveRoot or an invalid-parameter COM failure takes entries out. A session
 * flag makes every RootCount call after the first reload the roots and clear the user's files. The
 * view, size-unit and decimal settings are put on the service before roots are built, so the roots
 * use them. The symbol keeps the SuppressMessage attributes below, which are conditional on
 * CODE_ANALYSIS.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Cysaren.WebAccessMvc.Attributes;
using Cysaren.WebAccessMvc.Classes;
using static Cysaren.WebAccessMvc.Helpers.InfoTypes;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using Constants = Cysaren.WebAccessMvc.Classes.Constants;

namespace Cysaren.WebAccessMvc.Controllers
{
    /// <summary>
    /// Output caching is turned off, with no store and zero duration, so each tree request reaches
    /// these actions.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly), OutputCache(NoStore = true, Duration = 0, VaryByParam = "*"), CustomAuthorize]
    public class TreeViewController : BaseController
    {
        #region GetRootCount

        public ActionResult RootCount()
        {
            DebugLog.Log("Begin HomeController.RootCount");

            OleService oleService = GetOleServiceFromSession();
            
            // The flag exists only for this session. The first call just reads the count; every
            // later call reloads first.
            if (Session["FirstRootCountExecution"] == null)
            {
                Session["FirstRootCountExecution"] = true;
            }
            else
            {
                // The roots are reloaded and the user's folder is cleared before the count is
                // read, so the count reflects the reloaded roots.
                oleService.ReloadRoots();
                FileService.DeleteFilesInUserFolder(GetCurrentUserFromSession().SamAccountName);
            }

            var count = oleService.RootCount;

            DebugLog.Log("End HomeController.RootCount | Found: " + count);
            return Json(new { count }, JsonRequestBehavior.AllowGet);
            
        }
        
        #endregion

        #region GetScanByIndex

        [HttpGet]
        public ActionResult GetScanByIndex(int pScanIndex)
        {
            DebugLog.Log("Start HomeController.GetScanByIndex");

            OleService oleService = GetOleServiceFromSession();
            // The index goes straight to the service, and whatever scan it returns is serialized
            // as is.
            Scan scan = oleService.GetScanByIndex(pScanIndex);

            DebugLog.Log("End HomeControllerGetScanByIndex");
            return Json(scan, JsonRequestBehavior.AllowGet);
        }

        #endregion
        
        #region GetRootFolderByScan

        [HttpPost]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Actions must be Methods given by the Framework.")]
        public ActionResult GetRootFolderByScan(Scan[] pScans, bool pShowSizeChangesInTree, bool pShowCheckBoxes, IList<InfoType> pInfoTypes, Details pViewType, int pSizeUnit, int pDecimals)
        {
            DebugLog.Log("Start HomeController.GetRoots");

            OleService oleService = GetOleServiceFromSession();
            // A null post becomes an empty array. The loop then does nothing, SaveSelectedScans
            // returns early, and an empty JSON array is sent.
            pScans = pScans ?? Array.Empty<Scan>();
            var folderDatas = new List<FolderData>();
            var validScans = new List<Scan>();
            
            // These settings must come before the loop, because GetRootFolderByScan builds its
            // folders with them. The static overload works on the service already fetched.
            SetViewType(oleService, pViewType);
            SetSizeUnit(pSizeUnit);
            SetDecimals(pDecimals);
            
            foreach (var scan in pScans)
            {
                // Processing stops when the client has gone. Scans handled before that are still
                // saved at the end.
                if (!Response.IsClientConnected)
                    break;

                try
                {
                    var root = oleService.GetRootFolderByScan(scan, pShowSizeChangesInTree, pShowCheckBoxes, pInfoTypes, Response);
                    // A null root is left out of the reply, yet its scan still counts as valid and
                    // is saved.
                    if (root != null)
                    {
                        folderDatas.Add(root);
                    }
                    validScans.Add(scan);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // An invalid-parameter failure skips the scan and does not save it. Any other
                    // COM failure is rethrown, which skips SaveSelectedScans, so this request
                    // saves nothing.
                    if (oleService.GetLastErrorCode == Win32ErrorCodes.ERROR_INVALID_PARAMETER)
                        continue;
                    throw;
                }
            }

            SaveSelectedScans(validScans);

            DebugLog.Log("End HomeController.GetRoots");
            return Json(folderDatas, JsonRequestBehavior.AllowGet);
        }
        
        #endregion

        #region GetInfoTypesByRootFolderId

        [HttpPost]
        public ActionResult GetInfoTypesByRootFolderId(long pId, IList<InfoType> pInfoTypes)
        {
            var folderData = GetOleServiceFromSession().GetInfoTypesByRootFolderId(pId, pInfoTypes, Response);

            return Json(folderData, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region ReloadtRoots

        [HttpPost]
        public ActionResult ReloadRoots()
        {
            OleService oleService = GetOleServiceFromSession();
            FileService.DeleteFilesInUserFolder(GetCurrentUserFromSession().SamAccountName);
            oleService.ReloadRoots();

            return Json(true, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region SaveSelectedScans

        /// <summary>
        /// Merges scans into the session list, treating two scans as the same when their
        /// DisplayPath values give the same string. Example: stored A,B plus incoming B,C gives
        /// A,B,C, with the order of first arrival kept.
        /// </summary>
        private void SaveSelectedScans(List<Scan> pScans)
        {
            DebugLog.Log("Start HomeController.SaveVisibleRoots");

            // An empty input leaves the session untouched, so no empty list is stored.
            if (pScans.Count == 0)
            {
                return;
            }

            List<Scan> scans = Session[Constants.VisibleRoots] as List<Scan>;
            if (scans == null)
            {
                scans = new List<Scan>();
            }

            foreach (var lScan in pScans)
            {
                if (!scans.Any(i => i.DisplayPath.Value.ToString() == lScan.DisplayPath.Value.ToString()))
                {
                    scans.Add(lScan);
                }
            }            

            // Writing back is needed when the list was just created, because the new list is not
            // in the session yet.
            Session[Constants.VisibleRoots] = scans;
            DebugLog.Log("End HomeController.SaveVisibleRoots");
            return;
        }

        #endregion
        
        #region GetAllSelectedScans

        [HttpPost]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Actions must be Methods given by the Framework.")]
        public ActionResult GetAllSelectedScans(bool pShowSizeChangesInTree, bool pShowCheckBoxes, IList<InfoType> pInfoTypes)
        {
            DebugLog.Log("Start HomeController.GetAllVisibleRoots");

            List<FolderData> folderDatas = new List<FolderData>();

            List<Scan> scans = Session[Constants.VisibleRoots] as List<Scan>;

            if (scans != null)
            {
                OleService oleService = GetOleServiceFromSession();

                // Going backwards lets RemoveAt(i) drop an entry without shifting the indices
                // still to visit. Example: with three scans, removing index 1 leaves index 0 next,
                // which is unchanged.
                for (int i = scans.Count - 1; i >= 0 ; i--)
                {
                    try
                    {
                        var folderData = oleService.GetRootFolderByScan(scans[i], pShowSizeChangesInTree, pShowCheckBoxes, pInfoTypes, Response);
                        // Unlike GetRootFolderByScan, a null result is added here too.
                        folderDatas.Add(folderData);
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // An invalid-parameter failure drops the stored root, so the next call no
                        // longer retries it, and the other roots are still returned; any other
                        // failure is rethrown and this request fails.
                        if (oleService.GetLastErrorCode == Win32ErrorCodes.ERROR_INVALID_PARAMETER)
                            scans.RemoveAt(i);
                        else
                            throw;
                    }
                }

                DebugLog.Log("End HomeController.GetAllVisibleRoots: " + folderDatas.Count + " Roots.");
                // The loop collected roots from last to first, so reversing puts them back in
                // stored order.
                folderDatas.Reverse();
            }

            DebugLog.Log("End HomeController.GetAllVisibleRoots");
            return Json(folderDatas, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region GetSubFolders

        [HttpGet]
        public ActionResult GetSubFolders(long pId, FolderDataBase.ItemTypes pType, int pAmount, bool pShowCheckBoxes, bool pShowSizeChangesInTree)
        {
            DebugLog.Log("Start HomeController.GetSubFolders");

            IList<FolderData> folderDatas = GetOleServiceFromSession().GetSubFolders(pId, pType, pAmount, pShowSizeChangesInTree, pShowCheckBoxes, Response);

            DebugLog.Log("End HomeController.GetSubFolders");
            return Json(folderDatas, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region GetFurtherSubfolders

        [HttpGet]
        public ActionResult GetFurtherSubfolders(long pId, FolderDataBase.ItemTypes pType, int pAmount, bool pShowCheckBoxes, bool pShowSizeChangesInTree)
        {
            // Unlike GetSubFolders, the service gets -1 as its first argument and the id as the
            // final argument.
            IList<FolderData> folderDatas = GetOleServiceFromSession().GetSubFolders(-1, pType, pAmount, pShowSizeChangesInTree, pShowCheckBoxes, Response, pId);

            return Json(folderDatas, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region RemoveRoot

        [HttpPost]
        public ActionResult RemoveRoot(string pDisplayPath)
        {
            List<Scan> scans = Session[Constants.VisibleRoots] as List<Scan>;
            if (scans != null)
            {
                // SaveSelectedScans keeps display paths unique, so at most one scan can match. The
                // session list is changed in place and not stored again.
                Scan scan = scans.FirstOrDefault(x => x.DisplayPath.Value.ToString() == pDisplayPath);
                if (scan != null)
                {
                    scans.Remove(scan);
                }
            }

            // The reply is the same empty content whether or not a scan was found.
            return Content(string.Empty);
        }

        #endregion

        #region SetCheckState

        /// <summary>
        /// The check state is held only in the session's service; the action sends back no content.
        /// </summary>
        public void SetCheckState(long pId, bool pChecked)
        {
            OleService oleService = GetOleServiceFromSession();
            oleService.SetCheckState(pId, pChecked);
            return;
        }

        #endregion

        #region SetViewType

        /// <summary>
        /// A sort of Unknown stays Unknown. Any other sort is replaced by the new view type, so the
        /// tree is sorted by what it shows.
        /// </summary>
        public void SetViewType(Details pViewType)
        {
            OleService oleService = GetOleServiceFromSession();
            oleService.ViewType = pViewType;

            if (oleService.SortTree != Details.Unknown)
                oleService.SortTree = oleService.ViewType;

            return;
        }

        /// <summary>
        /// This overload does the same as the action above on a given service. GetRootFolderByScan
        /// uses it so the service is not fetched twice.
        /// </summary>
        public static void SetViewType(IOleService pOleService, Details pViewType)
        {
            pOleService.ViewType = pViewType;

            if (pOleService.SortTree != Details.Unknown)
                pOleService.SortTree = pOleService.ViewType;
        }

        #endregion

        #region SetTreeSort

        public void SetTreeSort(Details pSort)
        {
            OleService oleService = GetOleServiceFromSession();
            // The sort set here can be overwritten by the next SetViewType unless it is Unknown.
            oleService.SortTree = pSort;
            return;
        }

        #endregion

        #region SetSizeUnit

        public void SetSizeUnit(int pSizeUnit)
        {
            OleService oleService = GetOleServiceFromSession();
            // The integer is cast straight to the enum, and the service is only assigned when the
            // unit actually changes.
            var sizeUnit = (AppModel.SizeUnit)pSizeUnit;

            if (oleService.SizeUnit != sizeUnit)
                oleService.SizeUnit = sizeUnit;
        }

        #endregion

        #region SetDecimals

        public void SetDecimals(int pNumber)
        {
            GetOleServiceFromSession().Decimals = pNumber;
        }

        #endregion

        #region StartScan

        [HttpPost]
        public ActionResult StartScan(string pPath, int pScanIndex)
        {
            // The permission flag is checked before the service is touched, so a user without
            // StartScans gets an exception and no scan is started.
            if (!GetCurrentUserFromSession().Permissions.HasFlag(PermissionsEnum.StartScans))
                throw new UnauthorizedAccessException();
            
            GetOleServiceFromSession().StartScan(pPath, pScanIndex);
            return Json(string.Empty, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region GetScanState

        [HttpPost]
        public ActionResult GetScanState(Scan pScan)
        {
            OleService oleService = GetOleServiceFromSession();
            // The posted scan is sent back with only its ScanState replaced by the service's
            // current value.
            pScan.ScanState = oleService.GetScanState(pScan);
            return Json(pScan, JsonRequestBehavior.AllowGet);
        }

        #endregion
    }
}
