/*
 * Serves rows of the duplicate-files list as JSON through the session's OleService, either for
 * rows the client sends or for all children of a parent entry.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
    using System.Collections.Generic;
    using System.Web.Mvc;
    using System.Web.Script.Serialization;
    using Cysaren.WebAccessMvc.Attributes;
    using Cysaren.WebAccessMvc.Classes;
    using Cysaren.WebAccessMvc.Models;

    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    [CustomAuthorize]
    public class TabDuplicatesController : BaseController
    {
        [HttpPost]
        public ActionResult GetTableDataRows(IList<TableDataRow> pTableDataRows, long? pParentId = null, IList<InfoType> pInfoTypes = null, string pDisplayPath = null)
        {
            var lOleService = this.GetOleServiceFromSession();

            // Raising MaxJsonLength to int.MaxValue lets large row lists serialize past the
            // serializer's default size limit.
            var lSerializer = new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            };

            IList<TableDataRow> lTableDataRows;
            // The parent mode is used only when no rows are sent and a parent id, the info types
            // and a non-empty display path are all present. Any other mix of arguments falls
            // through to the rows the client passed.
            if (pTableDataRows == null && pParentId.HasValue && pInfoTypes != null && !string.IsNullOrEmpty(pDisplayPath))
            {
                lTableDataRows = lOleService.GetTableDataForParent(pParentId.Value, AppModel.ListTypes.DupfilesList, pInfoTypes, this.Response, pDisplayPath, false);
            }
            else
            {
                lTableDataRows = lOleService.GetTableDataRows(pTableDataRows, AppModel.ListTypes.DupfilesList, this.Response, false);
            }

            return this.Content(lSerializer.Serialize(lTableDataRows));
        }
    }
}
