/*
 * Answers anonymous requests with an empty JSON string.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
    using System.Web.Mvc;

    [AllowAnonymous]
    public class WarmupController : Controller
    {
        // GET: Warmup
        public ActionResult Index()
        {
            return this.Json(string.Empty, JsonRequestBehavior.AllowGet);
        }
    }
}
