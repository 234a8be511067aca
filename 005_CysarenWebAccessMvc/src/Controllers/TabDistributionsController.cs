/*
 * Renders a distribution chart image for a path into a file and returns its web path as JSON,
 * using the OLE service and the user held in the session. The controller reads the session without
 * writing to it, requires custom authorization and disables output caching.
 */
using Cysaren.WebAccessMvc.Attributes;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using System;
using System.Globalization;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.SessionState;

namespace Cysaren.WebAccessMvc.Controllers
{
  [SessionState(SessionStateBehavior.ReadOnly)]
  [OutputCache(Duration = 0, VaryByParam = "*", NoStore = true)]
  [CustomAuthorize]
  public class TabDistributionsController : BaseController
  {
    [HttpGet]
    public ActionResult GetImageData(int pImageHeight, int pImageWidth, long pPathId, bool pThreeD, string pSuffix, string pChartType)
    {
      DebugLog.Log("Start TabDistributions.GetImageData");
      // Enum.TryParse is case-sensitive here, so an unknown or differently cased chart type falls
      // back to ageoffileschart.
      if (!Enum.TryParse<AppModel.ChartTypes>(pChartType, out var lChartType))
      {
        lChartType = AppModel.ChartTypes.ageoffileschart;
      }
      // Both calls throw their expiry exceptions when the session has lost its objects, before any
      // service state is changed.
      var lOleService = GetOleServiceFromSession();
      var lCurrentUser = GetCurrentUserFromSession();
      // These values are set on the session's shared OLE service, which concurrent requests under
      // the read-only session share, so they are set and used under a lock on it.
      lock (lOleService)
      {
        lOleService.ImageHeight = pImageHeight;
        lOleService.ImageWidth = pImageWidth;
        lOleService.PathId = pPathId;
        lOleService.ThreeD = pThreeD;
        lOleService.ChartType = lChartType;
        // The same parsed value drives both the chart type and the distribution type.
        lOleService.DistributionType = lChartType;
        // The file name is built from the service, the user's account name, the chart type and the
        // suffix; the image is written to FilePath, and the client receives only WebPath.
        var lPaths = FileService.GenerateFileName(lOleService, lCurrentUser.SamAccountName, lChartType.ToString(), pSuffix);
        var lResponse = new ResponseImageData();
        lOleService.GenerateImage(lPaths.FilePath, lChartType, pPathId);
        lResponse.WebName = lPaths.WebPath;
        DebugLog.Log("End TabDistributionsController.GetImageData");
        // The response is serialized by hand and returned as text content rather than through a
        // JsonResult.
        return Content((new JavaScriptSerializer()).Serialize(lResponse));
      }
    }
  }
}
