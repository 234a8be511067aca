/*
 * Serves a POST that returns, as JSON, the table ids for one list type at a display path. The
 * service object comes from the session through the base controller. Grouping by file type is
 * applied only to the extensions list. For top-level requests of grouped extensions or duplicate
 * files, every row is flagged as having sub rows.
 */
using Cysaren.WebAccessMvc.Attributes;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net.Security;
using System.Web.UI;


namespace Cysaren.WebAccessMvc.Controllers
{
    /// <summary>
    /// Read-only session state avoids the exclusive session lock, so parallel table requests from
    /// one user are not serialized.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
    [CustomAuthorize]
    public class TablesController : BaseController
    {
        [HttpPost]
        public ActionResult GetTableIds(string pDisplayPath, AppModel.ListTypes pListType, long? pStartToken, int pPaging, bool pGroupExtensionsByFileType = false, long pParentId = -1)
        {
            if (string.IsNullOrEmpty(pDisplayPath))
            {
                throw new ArgumentException("A DisplayPath is required.");
            }

            var oleService = GetOleServiceFromSession();

            var serializer = new JavaScriptSerializer();
            // The serializer's default length limit would make Serialize throw on large row sets.
            serializer.MaxJsonLength = int.MaxValue;

            // Indicate whether to group the ExtensionsList by file type (only for the Extensions List)
            if (pListType == AppModel.ListTypes.ExtensionsList)
            {
                // Other list types leave whatever value the service already holds.
                oleService.GroupExtensionsByFileType = pGroupExtensionsByFileType;
            }

            DebugLog.Log("Start TablesController GetTableIds");
            DebugLog.Log($"Path: {pDisplayPath}");
            TableIds result = oleService.GetTableIds(pDisplayPath, pListType, pParentId, pStartToken, pPaging);
            DebugLog.Log("End TablesController GetTableIds");

            // The default -1 marks an outer request. A call with pParentId 17 fetches child rows,
            // which get no expander.
            if (pParentId == -1)
            {
                // If this is a Group of Extensions by File Type or a Duplicate Files List and this is the outer group, show the expander
                if (pGroupExtensionsByFileType || pListType == AppModel.ListTypes.DupfilesList)
                {
                    foreach (TableDataRow row in result.TableDataRows)
                    {
                        row.HasSubRows = true;
                    }
                }
            }

            return Content(serializer.Serialize(result));
        }
    }
}
