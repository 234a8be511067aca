/*
 * Backs the extensions tab. GetTableDataRows returns extension-list rows, either under a parent
 * node or for the rows given. SetFilterExtension turns selected extensions and extension groups
 * into a list of extension strings, applies that list as the OleService filter, and sets plain
 * details mode. ResetFilterExtension switches plain details off and applies the single "*" filter.
 * Both go through SetFilterExtensions, which applies the filter and then deletes the user's files.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
  using System.Web;
  using Cysaren.WebAccessMvc.Attributes;

  using System.Collections.Generic;
  using System.Linq;
  using System.Web.Mvc;
  using System.Web.Script.Serialization;

  using Cysaren.WebAccessMvc.Classes;
  using Cysaren.WebAccessMvc.Helpers;
  using Cysaren.WebAccessMvc.Models;
  using Cysaren.WebAccessMvc.Service;

#pragma warning disable CS1591
  /// <summary>
  /// TabExtensionsController
  /// </summary>
  [CustomAuthorize]
  [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
  [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
  public class TabExtensionsController : BaseController
  {

    #region Methods

    [HttpPost]
    public ActionResult GetTableDataRows(IList<TableDataRow> pTableDataRows, long? pParentId = null,
      IList<InfoType> pInfoTypes = null, string pDisplayPath = null)
    {
      OleService lOleService = this.GetOleServiceFromSession();
      var javaScriptSerializer = new JavaScriptSerializer();
      javaScriptSerializer.MaxJsonLength = int.MaxValue; 

      IList<TableDataRow> lDataRows;
      // Parent mode needs all four conditions: no rows, a parent id, info types, and a non-empty
      // display path. Any other mix, including all nulls, goes to GetTableDataRows with
      // pTableDataRows as given.
      if (pTableDataRows == null  && pParentId != null && pInfoTypes != null && !string.IsNullOrEmpty(pDisplayPath))
      {
        lDataRows = lOleService.GetTableDataForParent(pParentId.Value, AppModel.ListTypes.ExtensionsList,
                                                      pInfoTypes, this.Response, pDisplayPath);
      }
      else
      {
        lDataRows = lOleService.GetTableDataRows(
                                                      pTableDataRows, AppModel.ListTypes.ExtensionsList, this.Response,  false);
      }

      return this.Content(javaScriptSerializer.Serialize(lDataRows));
    }

    [HttpPost]
    public ActionResult SetFilterExtension(IList<FilterDto> pFilterDtos, string pPath, bool pShowDetailsPlain )
    {
      // An empty filter list or a missing path is rejected before any session state changes.
      if (pFilterDtos == null || pFilterDtos.Count == 0 || string.IsNullOrEmpty(pPath))
      {
        throw new InvalidArgumentException("Expected minimum 1 filter and a fullpath.");
      }

      OleService lOleService = this.GetOleServiceFromSession();

      var lInitExtensions = new List<FilterDto>();
      var lGroupExtensions = new List<FilterDto>();
      var lExtensions = new List<string>();

      // Each selection is either a single extension or a group, decided by IsGroup.
      lInitExtensions.AddRange(pFilterDtos.Where(x => x.IsGroup == false));
      lGroupExtensions.AddRange(pFilterDtos.Where(x => x.IsGroup));

      // First load all information from the exentsions
      IList<InfoType> lInfoTypes = InfoType.GetInfoTypes(lOleService, InfoTypes.Extensions.Name);
      // SingleOrDefault yields null when no info type has this name, and throws when more than one
      // does.
      InfoType lExtensionsInfoType =
        lInfoTypes.SingleOrDefault(x => x.Name == InfoTypes.Extensions.Name.ToString());

      // get extension itself
      foreach (FilterDto lFilterDto in lInitExtensions)
      {
        var lExtension = lOleService.GetListInformation(
          lFilterDto.Id, AppModel.ListTypes.ExtensionsList, lExtensionsInfoType).ToString();
        // Duplicates are skipped, so selecting the same extension twice adds it only once.
        if (!lExtensions.Any(x => x == lExtension))
        {
          lExtensions.Add(lExtension);
        }
      }

      // Each group replaces its members. The extensions of the rows GetTableIds returns for the
      // group under pPath are removed, then the group's own value is added. For example, singles
      // [a, b] plus a group holding b and c give [a, group].
      foreach (var lExtensionGroup in lGroupExtensions)
      {
        var lFilterDtos = lOleService.GetTableIds(pPath, AppModel.ListTypes.ExtensionsList, lExtensionGroup.Id);

        // get all extension from group
        foreach (TableDataRow lTableDataRow in lFilterDtos.TableDataRows)
        {
          var lExtension = lOleService.GetListInformation(
            lTableDataRow.Id, AppModel.ListTypes.ExtensionsList, lExtensionsInfoType).ToString();

          //remove double records, if any
          lExtensions.RemoveAll(x => x == lExtension);
        }
        
        string lGroupExtension = lOleService.GetListInformation(
            lExtensionGroup.Id, AppModel.ListTypes.ExtensionsList, lExtensionsInfoType).ToString();
        lExtensions.Add(lGroupExtension);
      }

      this.SetFilterExtensions(lExtensions);

      lOleService.ShowDetailsPlain = pShowDetailsPlain;

      // Returns an empty JSON string as an acknowledgement; the default Json behavior is enough
      // because the action is POST-only.
      return this.Json(string.Empty);
    }


    /// <summary>
    /// The OleService filter and the user's generated files are changed together here, so both
    /// callers keep them in step.
    /// </summary>
    private void SetFilterExtensions(IList<string> pExtentions)
    {
      OleService lOleService = this.GetOleServiceFromSession();
      lOleService.ApplyFilterExtensions(pExtentions);

      // now delete all files for current user
      // these file should be re-created
      FileService.DeleteFilesInUserFolder(this.GetCurrentUserFromSession().SamAccountName);
    }

    [HttpPost]
    public ActionResult ResetFilterExtension()
    {
      OleService lOleService = this.GetOleServiceFromSession();
      if(lOleService.ShowDetailsPlain)
      {
        lOleService.ShowDetailsPlain = false;
      }
      // The single "*" entry is the filter used for a reset.
      this.SetFilterExtensions(new List<string> { "*" });
      return this.Json(string.Empty);
    }

    #endregion
  }
}
