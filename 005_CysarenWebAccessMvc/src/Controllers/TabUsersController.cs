/*
 * Serves the users list and manages a user filter kept on the session's OleService. Rows are
 * fetched as JSON, SetFilterUser turns clicked rows into a semicolon-separated filter and deletes
 * the user's earlier analysis files, and ClearFilterUser removes the filter.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;
    using System.Web.Script.Serialization;
    using Cysaren.WebAccessMvc.Attributes;
    using Cysaren.WebAccessMvc.Classes;
    using Cysaren.WebAccessMvc.Exceptions;
    using static Cysaren.WebAccessMvc.Helpers.InfoTypes;
    using Cysaren.WebAccessMvc.Models;
    using Cysaren.WebAccessMvc.Service;

    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    [CustomAuthorize]
    public class TabUsersController : BaseController
    {
        [HttpPost]
        public ActionResult GetTableDataRows(IList<TableDataRow> pTableDataRows)
        {
            var lOleService = this.GetOleServiceFromSession();

            var lSerializer = new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            };

            IList<TableDataRow> lTableDataRows = lOleService.GetTableDataRows(pTableDataRows, AppModel.ListTypes.UsersList, this.Response, false);
            return this.Content(lSerializer.Serialize(lTableDataRows));
        }

        [HttpPost]
        public void ClearFilterUser()
        {
            var lOleService = this.GetOleServiceFromSession();
            lOleService.FilterUser = null;
        }

        [HttpPost]
        public ActionResult SetFilterUser(IList<FilterDto> pFilterDtos, string pPath, bool pShowDetailsPlain)
        {
            // Missing filters or an empty path raise an exception instead of clearing the filter.
            if (pFilterDtos == null || string.IsNullOrEmpty(pPath))
            {
                throw new InvalidArgumentException("No Filters passed or invalid Path.");
            }

            OleService lOleService = this.GetOleServiceFromSession();

            var lUserList = new List<string>();
            // The Name info type selects which column value is read for each clicked row.
            InfoType lInfoType = InfoType.GetInfoTypes(lOleService, Extensions.Name).SingleOrDefault(x => x.Name == Extensions.Name.ToString());

            foreach (FilterDto filterDto in pFilterDtos)
            {
                // get the column value which has been clicked on
                string lUser = lOleService.GetListInformation(filterDto.Id, AppModel.ListTypes.UsersList, lInfoType, false).ToString();
                // Duplicates are skipped, so two clicked rows for the same user add that user only
                // once. For example, users a, b, a yield "a;b".
                if (!lUserList.Any(x => x == lUser))
                {
                    lUserList.Add(lUser);
                }
            }

            lOleService.FilterUser = string.Join(";", lUserList);

            // Remove results from prior analysis
            FileService.DeleteFilesInUserFolder(this.GetCurrentUserFromSession().SamAccountName);
            lOleService.ShowDetailsPlain = pShowDetailsPlain;
            // Returns an empty JSON string, so the client gets a success with no data.
            return this.Json(string.Empty);
        }
    }
}
