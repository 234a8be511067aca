/*
 * Returns rows of the top-files list as JSON, passing the client's rows through the session's
 * OleService; the serializer's length limit is raised so large lists still serialize.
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
    public class TabTopController : BaseController
    {
        [HttpPost]
        public ActionResult GetTableDataRows(IList<TableDataRow> pTableDataRows)
        {
            var lOleService = this.GetOleServiceFromSession();

            var lSerializer = new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            };

            IList<TableDataRow> lTableDataRows = lOleService.GetTableDataRows(pTableDataRows, AppModel.ListTypes.TopFilesList, this.Response, false);
            return this.Content(lSerializer.Serialize(lTableDataRows));
        }
    }
}
