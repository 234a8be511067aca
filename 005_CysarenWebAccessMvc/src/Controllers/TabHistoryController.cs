/*
 * Renders a history chart image for a path over a date range and returns its web path as JSON. The
 * request validates the chart type and both dates, copies the chart options onto the session's
 * shared OleService, generates the image into a per-user file, and returns where the browser can
 * load it.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
    using System;
    using System.Globalization;
    using System.Web.Mvc;
    using System.Web.Script.Serialization;
    using Cysaren.WebAccessMvc.Attributes;
    using Cysaren.WebAccessMvc.Classes;
    using Cysaren.WebAccessMvc.Interfaces;
    using Cysaren.WebAccessMvc.Models;
    using Cysaren.WebAccessMvc.Service;

    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    [CustomAuthorize]
    public class TabHistoryController : BaseController
    {
        /// <summary>
        /// Invalid dates or a reversed range answer 400 with the status description
        /// "HistoryInvalidFormat" and a readable message, rather than throwing.
        /// </summary>
        [HttpGet]
        public ActionResult GetImageData(int pImageHeight, int pImageWidth, long pPathId, string pDateFrom, string pDateTo, bool pThreeD, bool pHistoryZero, bool pHistoryTotal, bool pChartHistoryEqualizeSeries, bool pRealSize, bool pAllocatedSpace, bool pAvarage, string pSuffix, string pChartType, bool pHistoryGrid)
        {
            DebugLog.Log("Start TabHistoryController.GetImageData");

            // Default is historychart.
            if (!Enum.TryParse(pChartType, out AppModel.ChartTypes lChartType))
            {
                // A missing or unrecognized chart type name falls back to historychart.
                // Enum.TryParse is case-sensitive here, so the name must match the enum member
                // exactly.
                lChartType = AppModel.ChartTypes.historychart;
            }

            DateTime lDateFrom;
            string lProductiveDateFrom;
            try
            {
                // The date must match AppModel.CurrentDateFormat exactly. It is then rewritten in
                // the fixed yyyy-MM-dd form that GenerateImage receives, whatever display format
                // is configured.
                lDateFrom = DateTime.ParseExact(pDateFrom, AppModel.CurrentDateFormat, CultureInfo.InvariantCulture);
                lProductiveDateFrom = lDateFrom.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                this.Response.StatusCode = 400;
                this.Response.StatusDescription = "HistoryInvalidFormat";
                // The message includes the expected format, so the client can show the user what
                // to type.
                return this.Content(Resources.Site.DateHasInvalidFormat + " " + string.Format(CultureInfo.InvariantCulture, Resources.Site.ExpectedX, AppModel.CurrentDateFormat));
            }

            DateTime lDateTo;
            string lProductiveDateTo;
            try
            {
                lDateTo = DateTime.ParseExact(pDateTo, AppModel.CurrentDateFormat, CultureInfo.InvariantCulture);
                lProductiveDateTo = lDateTo.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                this.Response.StatusCode = 400;
                this.Response.StatusDescription = "HistoryInvalidFormat";
                return this.Content(Resources.Site.DateHasInvalidFormat + " " + string.Format(CultureInfo.InvariantCulture, Resources.Site.ExpectedX, AppModel.CurrentDateFormat));
            }

            // Equal from and to dates pass, so a range of a single day is allowed.
            if (lDateTo < lDateFrom)
            {
                this.Response.StatusCode = 400;
                this.Response.StatusDescription = "HistoryInvalidFormat";
                return this.Content(Resources.Site.BeginDateBeforeEndDate);
            }

            OleService lOleService = this.GetOleServiceFromSession();
            IAppUser lCurrentUser = this.GetCurrentUserFromSession();

            // Refresh in Options; concurrent requests under the read-only session share the
            // session's OleService, so its settings are set and used under a lock on it.
            lock (lOleService)
            {
                lOleService.SetHistoryShowTypes(pRealSize, pAllocatedSpace, pAvarage);
                lOleService.ImageHeight = pImageHeight;
                lOleService.ImageWidth = pImageWidth;
                lOleService.PathId = pPathId;
                lOleService.ChartType = lChartType;
                lOleService.ThreeD = pThreeD;
                lOleService.ShowZero = pHistoryZero;
                lOleService.ShowTotalDiskSpace = pHistoryTotal;
                lOleService.ChartHistoryEqualizeSeries = pChartHistoryEqualizeSeries;
                lOleService.HistoryGrid = pHistoryGrid;

                // The file name is derived from the user's account, the chart type and the
                // client's suffix, which keeps each user's images apart.
                FileServicePaths lFileServicePaths = FileService.GenerateFileName(lOleService, lCurrentUser.SamAccountName, lChartType.ToString(), pSuffix, null);

                var lImageData = new ResponseImageData();

                // The image is written to the physical FilePath, while the client receives only
                // the matching WebPath.
                lOleService.GenerateImage(lFileServicePaths.FilePath, lChartType, pPathId, lProductiveDateFrom, lProductiveDateTo);
                lImageData.WebName = lFileServicePaths.WebPath;

                DebugLog.Log("End TabHistoryController.GetImageData");

                // The response is still built inside the lock, so no other request can change the
                // options until this image is finished.
                return this.Content(new JavaScriptSerializer().Serialize(lImageData));
            }
        }
    }
}
