/*
 * Renders chart images on demand. GetImageData stores the requested size, path, 3D flag and chart
 * type on the session's OleService, and adjusts its treemap options. It then has FileService build
 * a per-user file path, asks the OleService to draw the image at that path, and returns the
 * matching web path as JSON. All of this runs inside one lock on the OleService, so the settings
 * that are written and the image that is drawn belong to the same request.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
  using System;

  using System.Diagnostics.CodeAnalysis;
  using System.Web;
  using Cysaren.WebAccessMvc.Attributes;
  using System.Web.Mvc;
  using System.Web.Script.Serialization;

  using Cysaren.WebAccessMvc.Classes;
  using static Cysaren.WebAccessMvc.Classes.Treemap;
  using Cysaren.WebAccessMvc.Service;
  using Cysaren.WebAccessMvc.Models;

#pragma warning disable CS1591
  /// <summary>
  /// TabChartsController
  /// </summary>
  [CustomAuthorize]
  [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
  [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
  public class TabChartsController : BaseController
  {
    [HttpGet]
    public ActionResult GetImageData(int pImageHeight, int pImageWidth, long pPathId, bool pThreeD, string pChartType, string pSuffix, int pTmoChangedOption)
    {
      DebugLog.Log("Start TabChartsController.GetImageData");
      AppModel.ChartTypes lChartType;
      // A chart type name that does not parse as a ChartTypes value falls back to piechart.
      if(!Enum.TryParse(pChartType, out lChartType))
      {
        lChartType = AppModel.ChartTypes.piechart;
      }

      OleService lOleService = GetOleServiceFromSession();
      var lAppUser = GetCurrentUserFromSession();

      // Concurrent requests under the read-only session share the session's OleService, so its
      // settings are set and used under a lock on it.
      lock (lOleService)
      {
        lOleService.ImageHeight = pImageHeight;
        lOleService.ImageWidth = pImageWidth;
        lOleService.PathId = pPathId;
        lOleService.ThreeD = pThreeD;
        lOleService.ChartType = lChartType;

        if (lChartType == AppModel.ChartTypes.treemap)
        {
          // For treemaps, the sign of pTmoChangedOption picks the action and its magnitude picks
          // the flag. For example, -4 clears flag value 4 from the stored options, 4 sets it, and
          // 0 leaves them unchanged. Other chart types ignore this value.
          if (pTmoChangedOption < 0)
          {
            pTmoChangedOption = Math.Abs(pTmoChangedOption);
            var option = (TreeMapAdditionalOption)pTmoChangedOption;
            lOleService.TreeMapAdditionalOptions = lOleService.TreeMapAdditionalOptions & ~option;
          }
          else if (pTmoChangedOption > 0)
          {
            var option = (TreeMapAdditionalOption)pTmoChangedOption;
            lOleService.TreeMapAdditionalOptions = lOleService.TreeMapAdditionalOptions | option;
          }
        }

        // The file name depends on the user's account name, the chart type and pSuffix. The image
        // is written to FilePath, while the client only receives WebPath.
        var lPaths = FileService.GenerateFileName(lOleService, lAppUser.SamAccountName, lChartType.ToString(), pSuffix);
        lOleService.GenerateImage(lPaths.FilePath, lChartType, pPathId);

        var lResponseImageData = new ResponseImageData();
        lResponseImageData.WebName = lPaths.WebPath;

        DebugLog.Log("End TabChartsController.GetImageData");

        // The result is serialized by hand and sent as plain content, not through Json().
        return this.Content(new JavaScriptSerializer().Serialize(lResponseImageData));
      }
    }
  }
}
