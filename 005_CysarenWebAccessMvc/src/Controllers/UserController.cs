/*
 * Shows the reset view for a code unless the configuration locks this controller, in which case it
 * redirects to the error page.
 */
namespace Cysaren.WebAccessMvc.Controllers
{
    using System;
    using System.Web.Mvc;
    using Cysaren.WebAccessMvc.Classes;

    public class UserController : Controller
    {
        [HttpGet]
        public ActionResult Reset(string pCode)
        {
            // An empty code throws before the lock setting is checked.
            if (string.IsNullOrEmpty(pCode))
            {
                throw new ArgumentException("The code-parameter is null or empty.");
            }

            if (WebAccessConfig.Cached.LockUserController)
            {
                return this.RedirectToAction("Index", "Error", new { pMessage = Resources.Site.UserControllerIsLockedMessage });
            }
            else
            {
                return this.View();
            }
        }
    }
}
