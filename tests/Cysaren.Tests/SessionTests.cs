using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Controllers;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Service;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace Cysaren.Tests
{
    // The site's own database, made as the setup's /CREATEORUPDATEFIREBIRD makes it, and the session built on it.
    public class SessionTests
    {
        const string cAnna = "S-1-5-21-1004336348-1177238915-682003330-1001", cBen = "S-1-5-21-1004336348-1177238915-682003330-1002";

        public SessionTests()
        {
            Database();
        }

        // Embedded Firebird shuts the database down when its last attachment detaches; an attach that meets that shutdown
        // fails or leaves the engine spinning in its detach. One attachment held for the whole run keeps the database open.
        static FbConnection sHeld;

        internal static void Database()
        {
            TestEnvironment.Init();
            if (FirebirdWrapper.DatabaseExists)
            {
                Hold();
                return;
            }
            using (var lConnection = new FbConnection(new FirebirdWrapper().Connectionstring))
            {
                FirebirdWrapper.CreateDatabase(lConnection);
                using (var lCommand = new FbCommand { Connection = lConnection })
                {
                    lConnection.Open();
                    FirebirdWrapper.CreateOrUpdateSchema(lCommand);
                    FirebirdWrapper.CreateDefaultData(lCommand);
                }
            }
            // anna holds a licence as a Normal user; ben signed in lately but has no role.
            var lWrapper = new FirebirdWrapper();
            foreach (string lName in new[] { "anna", "ben" })
                lWrapper.InsertOrUpdateAdAccount(AdHandler.FindUserOnLocalMachine(lName, IdentityType.SamAccountName).Result);
            Role lNormal = lWrapper.GetRoleByName(FirebirdWrapper.BuildInRoles.Normal);
            lNormal.AdAccounts.Add(new AdAccount { Sid = cAnna });
            lWrapper.InsertOrUpdateRoleAdAccountsAssoc(lNormal);
            lWrapper.UpdateLastLoginBySids(new List<string> { cAnna, cBen }, DateTime.Now.AddDays(-2));
            Hold();
        }

        static void Hold()
        {
            if (sHeld != null)
                return;
            sHeld = new FbConnection(new FirebirdWrapper().Connectionstring);
            sHeld.Open();
        }

        [Fact]
        public async Task TheDatabaseKeepsRolesAccountsAndLogins()
        {
            var lWrapper = new FirebirdWrapper();
            Assert.Equal(new[] { "Administrator", "Normal", "Restricted" }, lWrapper.GetAllRoles.Select(r => r.Name));

            // An account written again is updated in place.
            lWrapper.InsertOrUpdateAdAccount(await AdHandler.FindUserOnLocalMachine("anna", IdentityType.SamAccountName));
            Assert.Equal(new[] { "Normal" }, lWrapper.GetRolesByAdAccountSidList(new[] { cBen, cAnna }).Select(r => r.Name));
            Assert.Equal(new[] { "anna" }, (await lWrapper.GetAdAccountsRoleAssoc(lWrapper.GetRoleByName(FirebirdWrapper.BuildInRoles.Normal).Id)).Select(a => a.SamAccountName));

            // Logins older than 30 days no longer use a licence.
            List<RegisteredUser> lUsed = await lWrapper.UsedLicenses();
            Assert.Equal(new[] { "anna", "ben" }, lUsed.Select(u => u.SamAccountName).OrderBy(n => n));
            Assert.True(lUsed.All(u => u.ConsumesALicense()));
            lWrapper.UpdateLastLoginBySids(new List<string> { cBen }, DateTime.Now.AddDays(-31));
            Assert.Equal(new[] { "anna" }, (await lWrapper.UsedLicenses()).Select(u => u.SamAccountName));
            lWrapper.UpdateLastLoginBySids(new List<string> { cBen }, DateTime.Now.AddDays(-2));
        }

        internal static async Task<Tuple<ActionResult, FakeContext>> SignIn(string pName)
        {
            var lContext = new FakeContext();
            lContext.Request.Cookies.Add(AuthModel.CreateAuthCookie(pName, AdHandler.ComputerName, true, false));
            ActionResult lResult = await lContext.Controller(new SessionController()).CreateNewOleService("Home", "About");
            return Tuple.Create(lResult, lContext);
        }

        [Fact]
        public async Task AUserWhoHoldsALicenceGetsASessionAndOthersAreRefused()
        {
            var lAnna = await SignIn("anna");
            Assert.Equal("About", ((RedirectToRouteResult)lAnna.Item1).RouteValues["action"]);
            Assert.Equal("anna", ((AppUser)lAnna.Item2.Session["CurrentUser"]).SamAccountName);
            var lOleService = (OleService)lAnna.Item2.Session[Constants.OleServiceFromSession];
            Assert.NotNull(lOleService);
            lOleService.Dispose();

            // ben holds a licence but no role.
            var lBen = (RedirectToRouteResult)(await SignIn("ben")).Item1;
            Assert.Equal(Resources.Site.NotAuthorizedBecauseNoRole + " " + Resources.Site.PleaseContactAdmin, lBen.RouteValues["pMessage"]);
            Assert.Equal(403, lBen.RouteValues["pStatusCode"]);

            // admin holds none, and the refused licence counts none.
            var lAdmin = await SignIn("admin");
            Assert.Equal(403, ((RedirectToRouteResult)lAdmin.Item1).RouteValues["pStatusCode"]);
            Assert.Null(lAdmin.Item2.Session["CurrentUser"]);
        }
    }
}
