/*
 * Serves the details tab from the session's OleService. GetTableDataRows returns rows of the
 * details list as JSON. GetInfoTypes returns the info types defined for details. SetAnnotations
 * passes annotation text for the given rows on to the OleService.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
  using System.Diagnostics.CodeAnalysis;
  using System.Web;
  using Cysaren.WebAccessMvc.Attributes;
  using System.Collections.Generic;
  using System.Web.Mvc;
  using System.Web.Script.Serialization;

  using Cysaren.WebAccessMvc.Classes;
  using Cysaren.WebAccessMvc.Helpers;
  using Cysaren.WebAccessMvc.Service;

  using Cysaren.WebAccessMvc.Models;

#pragma warning disable CS1591
  /// <summary>
  /// TabDetailsController
  /// </summary>
  [CustomAuthorize]
  [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
  [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
  public class TabDetailsController : BaseController
  {

    #region Methods

    [HttpPost]
    public ActionResult GetTableDataRows(IList<TableDataRow> pTableDataRows)
    {
      OleService lOleService = this.GetOleServiceFromSession();
      var javaScriptSerializer = new JavaScriptSerializer();
      // Raising MaxJsonLength lets long row lists serialize; with the default limit, Serialize
      // throws once the output grows too large.
      javaScriptSerializer.MaxJsonLength = int.MaxValue;
      
      IList<TableDataRow> lDataRows = lOleService.GetTableDataRows(
        pTableDataRows, AppModel.ListTypes.DetailsList, this.Response, false);

      return this.Content(javaScriptSerializer.Serialize(lDataRows));
    }


    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "settled by the mvc-framework")]
    public string GetInfoTypes()
    {
      OleService lOleService = GetOleServiceFromSession();
      DebugLog.Log("Start TabsDetailsController GetInfoTypes");
      IList<InfoType> lInfoTypes = InfoType.GetInfoTypes(lOleService, InfoTypes.Details.Name);

      DebugLog.Log("End TabsDetailsController GetInfoTypes");

      // Returning a plain string makes MVC write the JSON text directly as the response body.
      return new JavaScriptSerializer().Serialize(lInfoTypes);
    }

    /// <summary>
    /// Has no verb attribute, so it answers any HTTP method and sends back no content.
    /// </summary>
    public void SetAnnotations(string pAnnotationText, IList<TableDataRow> pTableDataRows)
    {
      OleService lOleService = this.GetOleServiceFromSession();

      lOleService.SetAnnotationText(pAnnotationText, pTableDataRows);
    }

    #endregion

  }
}
