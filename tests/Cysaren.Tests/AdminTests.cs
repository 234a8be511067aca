/*
 * Drives AdminController's actions as a signed-in user. Roles are saved, cloned and deleted.
 * Accounts are searched and licence holders listed. Error reports are written, mailed to a local
 * receiver and removed, and the debug log is zipped, listed and deleted. The constructor prepares
 * the database, error reporting and the log folder, stores admin's account with a login a day old
 * and puts its SID into the Administrator role. Dispose empties that role and moves admin's login
 * 60 days back. Each test gets its controller through Admin, which keeps the sign-in's FakeContext
 * in mContext so that more controllers can share that session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using Cysaren.WebAccessMvc;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Controllers;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;
using Xunit;

namespace Cysaren.Tests
{
    // The administration page's actions, on a session Session/CreateNewOleService built for admin, who for these tests
    // holds a licence and the Administrator role.
    public class AdminTests : IDisposable
    {
        /// <summary>
        /// The SIDs that the tests pair with the local accounts admin and ben in role and login
        /// records.
        /// </summary>
        const string cAdmin = "S-1-5-21-1004336348-1177238915-682003330-500", cBen = "S-1-5-21-1004336348-1177238915-682003330-1002";
        readonly FirebirdWrapper mWrapper;
        readonly Role mAdministrators;
        /// <summary>
        /// Replaced on every call to Admin, so it always holds the context of the latest sign-in.
        /// </summary>
        FakeContext mContext;

        public AdminTests()
        {
            SessionTests.Database();
            // What Application_Start sets up: the error reports and the Cysaren log in the debug-log folder.
            ErrorReportWrapper.SetupErrorReportingForApp();
            AppModel.DebugLogEnableViaConfig();
            mWrapper = new FirebirdWrapper();
            // Constructors cannot await, so the lookup's task is waited on with Result before
            // admin's account is stored.
            mWrapper.InsertOrUpdateAdAccount(AdHandler.FindUserOnLocalMachine("admin", System.DirectoryServices.AccountManagement.IdentityType.SamAccountName).Result);
            mWrapper.UpdateLastLoginBySids(new List<string> { cAdmin }, DateTime.Now.AddDays(-1));
            // Adds admin's SID to the Administrator role and writes the role's account links.
            // Dispose clears the same list and writes it again.
            mAdministrators = mWrapper.GetRoleByName(FirebirdWrapper.BuildInRoles.Administrator);
            mAdministrators.AdAccounts.Add(new AdAccount { Sid = cAdmin });
            mWrapper.InsertOrUpdateRoleAdAccountsAssoc(mAdministrators);
        }

        public void Dispose()
        {
            mAdministrators.AdAccounts.Clear();
            mWrapper.InsertOrUpdateRoleAdAccountsAssoc(mAdministrators);
            // Sets admin's last login 60 days back, well past the 30 days within which a login
            // consumes a licence.
            mWrapper.UpdateLastLoginBySids(new List<string> { cAdmin }, DateTime.Now.AddDays(-60));
        }

        async Task<AdminController> Admin(string pName = "admin")
        {
            // Item2 of the sign-in result is the FakeContext. Controller attaches the new
            // controller to it, and so to its session.
            mContext = (await SessionTests.SignIn(pName)).Item2;
            return mContext.Controller(new AdminController());
        }

        /// <summary>
        /// Throws InvalidCastException if the action returned anything but a JsonResult, for
        /// example a redirect.
        /// </summary>
        static T Data<T>(ActionResult pResult) => (T)((JsonResult)pResult).Data;

        [Fact]
        public async Task RolesAreSavedClonedAndDeleted()
        {
            AdminController lAdmin = await Admin();
            // The Id given here is not used afterwards: the saved role's Id is read from the
            // action's result.
            var lRole = new Role { Id = -1, Name = "Auditors", Description = "read only", AssignedPermissions = PermissionsEnum.ShowAllData };
            lRole.AdAccounts.Add(new AdAccount { Sid = cBen, Domain = AdHandler.ComputerName, SamAccountName = "ben", IsLocalAccount = true });
            Role lSaved = Data<Role>(await lAdmin.TabPermissionsSave(lRole));
            Assert.Equal(new[] { "ben" }, Data<IEnumerable<AdAccount>>(await lAdmin.TabPermissionsGetAdAccountsByRoleId(lSaved.Id)).Select(a => a.SamAccountName));

            // Kept before cloning, because the saved role is passed to the clone action.
            int lSavedId = lSaved.Id;
            // The clone gets the name with " (Copy)" appended and the same accounts as the role it
            // was made from.
            Role lCopy = Data<Role>(await lAdmin.TabPermissionsClone(lSaved));
            Assert.Equal("Auditors (Copy)", lCopy.Name);
            Assert.Equal(new[] { "ben" }, Data<IEnumerable<AdAccount>>(await lAdmin.TabPermissionsGetAdAccountsByRoleId(lCopy.Id)).Select(a => a.SamAccountName));

            lAdmin.TabPermissionDeleteRole(lCopy.Id);
            lAdmin.TabPermissionDeleteRole(lSavedId);
            // Once both roles are deleted, only the three built-in roles are left, in this order.
            Assert.Equal(new[] { "Administrator", "Normal", "Restricted" }, Data<IList<Role>>(lAdmin.TabPermissionsGetAllRoles()).Select(r => r.Name));
        }

        [Fact]
        public async Task AccountsAreFoundAndTheLicenceHoldersListed()
        {
            AdminController lAdmin = await Admin();
            // The names are sorted before comparing, so only the set of matches is checked, not
            // the order of the search.
            var lFound = Data<IEnumerable<IAdAccount>>(lAdmin.FindAccountByLogin("a*")).Select(a => a.SamAccountName).OrderBy(n => n);
            Assert.Equal(new[] { "admin", "Administrators", "anna", "Storage" }, lFound);
            // The spaces around the name must not stop the match.
            Assert.Equal(new[] { "ben" }, Data<IEnumerable<IAdAccount>>(lAdmin.FindAccountByLogin(" ben ")).Select(a => a.SamAccountName));
            // Holders are admin, anna and ben: the accounts whose logins the test data dates
            // within the licence period.
            var lHolders = Data<IEnumerable<RegisteredUser>>(await lAdmin.LicensesGetAccountList()).Select(u => u.SamAccountName).OrderBy(n => n);
            Assert.Equal(new[] { "admin", "anna", "ben" }, lHolders);

            // anna's role has no admin permission: she may neither list roles nor delete ben's licence record, whose
            // 30 days have run out.
            var lRefused = (RedirectToRouteResult)(await Admin("anna")).TabPermissionsGetAllRoles();
            Assert.Equal("Error", lRefused.RouteValues["controller"]);
            // Sets ben's login 31 days back, so his record would be deletable if anna had the
            // right. The finally block puts it back to two days, so ben stays a licence holder for
            // the assertion below and for later tests.
            mWrapper.UpdateLastLoginBySids(new List<string> { cBen }, DateTime.Now.AddDays(-31));
            try
            {
                // Admin signs in again, so anna gets a fresh session and controller.
                Assert.IsType<RedirectToRouteResult>(await (await Admin("anna")).DeleteAdAccount(new AdAccount { Sid = cBen, Domain = AdHandler.ComputerName }));
            }
            finally
            {
                mWrapper.UpdateLastLoginBySids(new List<string> { cBen }, DateTime.Now.AddDays(-2));
            }
            // The refused delete left ben's record in place.
            Assert.Contains("ben", (await mWrapper.UsedLicenses()).Select(u => u.SamAccountName));
        }

        [Fact]
        public async Task ErrorReportsAreSavedListedSentAndDeleted()
        {
            AdminController lAdmin = await Admin();
            // Starts from an empty report folder, so the count below is exactly 1.
            lAdmin.DeleteAllErrorReports();
            // Uses the same signed-in context, so the JavaScript error is recorded as a report
            // that the admin actions can see.
            mContext.Controller(new ErrorController()).LogJavaScriptError(new JavaScriptError { Message = "x is undefined", Url = "/Home/Index", Line = 12 });
            Assert.Equal(1, Data<int>(lAdmin.CountAllErrorReports()));
            Assert.Contains("x is undefined", Data<IEnumerable<ErrorReportWrapper>>(lAdmin.GetAllErrorReports()).Single().Details);

            // A fresh folder per run, so the Single below finds only this send's mail.
            string lReceived = TestEnvironment.NewFolder("received-" + Guid.NewGuid().ToString("N"));
            // The receiver is stopped as soon as the send has returned.
            using (Receiver(lReceived))
                Assert.True(Data<bool>(lAdmin.SendErrorReports("admin@example.test")));
            Assert.Contains("MailFrom: <admin@example.test>", File.ReadAllText(Directory.GetFiles(lReceived, "fields.txt", SearchOption.AllDirectories).Single()));
            // A successful send removes the reports it mailed.
            Assert.Equal(0, Data<int>(lAdmin.CountAllErrorReports()));

            // A failed request's report keeps its URL, but not a body that holds a password, also in JSON.
            var lRequest = new HttpContext(new PostRequest("{\"pUserName\":\"admin\",\"pPassword\":\"hunter2\"}"));
            lRequest.AddError(new HttpException(404, "not found"));
            HttpContext.Current = lRequest;
            try
            {
                // The host binds the application to the request; what follows the saved report needs a running site.
                var lApplication = new MvcApplication();
                // Sets HttpApplication's private context field, so that MvcApplication reads this
                // request and its error as the host would provide them.
                typeof(HttpApplication).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lApplication, lRequest);
                // Calls the private Application_Error handler. Record.Exception catches whatever
                // it throws after the report has been saved, so the test goes on to read that
                // report.
                Record.Exception(() => typeof(MvcApplication).GetMethod("Application_Error", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lApplication, new object[] { null, EventArgs.Empty }));
            }
            finally
            {
                // Cleared in finally, so later code does not run against this request.
                HttpContext.Current = null;
            }
            // The earlier sends and deletes left no other report, so exactly one XML file must be
            // present.
            string lReport = File.ReadAllText(Directory.GetFiles(AppModel.cPathToErrorReportDir, "*.xml").Single());
            Assert.Contains("Request Uri: http://127.0.0.1/Auth/Nope | Params: " + Resources.Site.CannotShowParametersBecauseOfPassword, lReport);
        }

        // A POST as the ASP.NET host hands it in.
        sealed class PostRequest : SimpleWorkerRequest
        {
            readonly byte[] mBody;
            public PostRequest(string pBody) : base("/", TestEnvironment.Root, "Auth/Nope", "", new StringWriter()) { mBody = Encoding.UTF8.GetBytes(pBody); }
            public override string GetHttpVerbName() => "POST";
            public override byte[] GetPreloadedEntityBody() => mBody;
            public override bool IsEntireEntityBodyIsPreloaded() => true;
            /// <summary>
            /// Only Content-Length and Content-Type are answered, so the body is read as JSON of
            /// its exact length. Every other known header is null.
            /// </summary>
            public override string GetKnownRequestHeader(int pIndex) => pIndex == HeaderContentLength ? mBody.Length.ToString() : pIndex == HeaderContentType ? "application/json" : null;
        }

        [Fact]
        public async Task TheDebugLogIsZippedWhenSwitchedOffListedAndDeleted()
        {
            AdminController lAdmin = await Admin();
            // The log must be on before writing, so that switching it off has a file to zip.
            lAdmin.SetDebugLog(true);
            DebugLog.Log("written while the debug log is on");
            // Switching off returns the new zip, and the list must then contain its name.
            var lZip = Data<DebugLogZipFile>(lAdmin.SetDebugLog(false));
            Assert.Contains(lZip.Filename, Data<IEnumerable<DebugLogZipFile>>(lAdmin.GetAllDebugLogs()).Select(z => z.Filename));
            lAdmin.DeleteDebugLog(lZip.Filename);
            Assert.DoesNotContain(lZip.Filename, Data<IEnumerable<DebugLogZipFile>>(lAdmin.GetAllDebugLogs()).Select(z => z.Filename));
        }

        // The bug-report receiver of stubs/, on free ports, with the site's setting pointed at it.
        static IDisposable Receiver(string pFolder)
        {
            // Two separate free ports, one for the receiver's HTTP side and one for its SMTP side.
            int lHttp = TestEnvironment.FreePort(), lSmtp = TestEnvironment.FreePort();
            // The script is found by climbing five folders up from the test output folder.
            string lScript = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "BugReportReceiver", "receiver.py");
            Process lProcess = Process.Start(new ProcessStartInfo("python3", "\"" + lScript + "\" \"" + pFolder + "\" " + lHttp + " " + lSmtp) { UseShellExecute = false });
            // Set process-wide and not restored, so any later send in this process also goes to
            // this URL.
            Environment.SetEnvironmentVariable("CYSAREN_BUGREPORT_URL", "http://127.0.0.1:" + lHttp + "/bugrepmailer.php");
            // Waits at most 50 × 100 ms, that is 5 seconds. If the port never opens, the test goes
            // on and the send will fail.
            for (int i = 0; i < 50 && !Listening(lHttp); i++)
                Thread.Sleep(100);
            return new Stop(lProcess);
        }

        sealed class Stop : IDisposable
        {
            readonly Process mProcess;
            public Stop(Process pProcess) { mProcess = pProcess; }
            /// <summary>
            /// Kills the receiver, since it does not exit by itself, then releases the process
            /// handle.
            /// </summary>
            public void Dispose() { mProcess.Kill(); mProcess.Dispose(); }
        }

        static bool Listening(int pPort)
        {
            // A connection that succeeds means the port is listening. SocketException means it is
            // not listening yet.
            try { using (new TcpClient("127.0.0.1", pPort)) return true; }
            catch (SocketException) { return false; }
        }
    }
}
