/*
 * Runs the setup program's database switches in a child mono process against a fresh data folder
 * for each test instance. The database is then read back with Firebird's isql, whose output is
 * flattened to single-spaced text for comparison. Each test first writes a stored setup file and a
 * users XML file, which the setup reads as it creates or updates the database.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cysaren.WebAccessMvc.Models;
using Xunit;

namespace Cysaren.Tests
{
    // The setup's database switches run as the installer runs them, each in a process of its own, and the database is
    // read back with Firebird's isql: the embedded engine inside this test host now and then hangs under Mono.
    public class SetupDatabaseTests
    {
        /// <summary>
        /// A new GUID per instance gives each test its own folder and so its own database file; the
        /// data folder sits two levels below that folder.
        /// </summary>
        readonly string mData = Path.Combine(TestEnvironment.NewFolder("setup-db-" + Guid.NewGuid().ToString("N")), "CYSAREN Software", "SpaceObServer Web Access");

        public SetupDatabaseTests()
        {
            TestEnvironment.Init();
            Directory.CreateDirectory(mData);
        }

        /// <summary>
        /// Formats local time the given number of days ago, e.g. 3 gives the moment three days
        /// before now as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        static string Stamp(int pDaysAgo) => DateTime.Now.AddDays(-pDaysAgo).ToString("yyyy-MM-dd HH:mm:ss");

        void StoredSetup(string pBuildTarget)
        {
            // The stored setup names ".\\admin" as its account, which the import later places in
            // the Administrator role.
            SetupTests.StoredSetupFile(mData, ".\\admin", pBuildTarget);
        }

        int Setup(string pSwitch)
        {
            var lInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomSetup.exe") + "\" " + pSwitch) { UseShellExecute = false };
            // The data root is two levels above mData, the folder made by NewFolder, so the setup
            // resolves the same data folder the test writes into.
            lInfo.EnvironmentVariables["CYSAREN_DATA_ROOT"] = Path.GetDirectoryName(Path.GetDirectoryName(mData));
            using (Process lProcess = Process.Start(lInfo))
            {
                // A setup run that has not exited within 60 seconds fails the test instead of
                // hanging it.
                Assert.True(lProcess.WaitForExit(60000));
                return lProcess.ExitCode;
            }
        }

        string Sql(string pQuery)
        {
            string lScript = Path.Combine(mData, "query.sql");
            // "set list on" makes isql print each column as a name and value pair; the script file
            // is rewritten for every query.
            File.WriteAllText(lScript, "set list on;\n" + pQuery + "\n");
            var lInfo = new ProcessStartInfo("isql-fb", "-user SYSDBA -i \"" + lScript + "\" \"" + Path.Combine(mData, "WEBACCESS.FDB") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process lProcess = Process.Start(lInfo))
            {
                string lOutput = lProcess.StandardOutput.ReadToEnd();
                lProcess.WaitForExit();
                // Splitting on spaces and line breaks and rejoining with single spaces removes
                // isql's padding, e.g. "NAME   Administrator\nPERMISSIONS 31" becomes "NAME
                // Administrator PERMISSIONS 31".
                return string.Join(" ", lOutput.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// Lists every role with its members, ordered by role id so the expected strings have a
        /// fixed order.
        /// </summary>
        const string cMembers = "select r.name, r.permissions, a.samaccountname from Roles r join Roles_AdAccounts_Assoc x on x.Role_id = r.id join AdAccounts a on a.sid = x.AdAccount_sid order by r.id;";

        [Fact]
        public void CreateOrUpdateFirebirdMakesRolesAndImportsTheAdminAndTheLegacyUsers()
        {
            StoredSetup("Full");
            // anna last signed in 3 days ago and ben 60 days ago.
            File.WriteAllText(Path.Combine(mData, "SpaceObServerWebAccessUsers.xml"),
                "<Users><User sid=\"S-1-5-21-1004336348-1177238915-682003330-1001\" SamAccountName=\"anna\" timestamp=\"" + Stamp(3) + "\" ShowUserDataOnly=\"false\" />"
                + "<User sid=\"S-1-5-21-1004336348-1177238915-682003330-1002\" SamAccountName=\"ben\" timestamp=\"" + Stamp(60) + "\" ShowUserDataOnly=\"true\" /></Users>");

            Assert.Equal(0, Setup("/CREATEORUPDATEFIREBIRD"));

            Assert.Equal("NAME Administrator PERMISSIONS 31 NAME Normal PERMISSIONS 14 NAME Restricted PERMISSIONS 0", Sql("select name, permissions from Roles order by id;"));
            // After the import, admin is in Administrator, anna in Normal and ben in Restricted.
            Assert.Equal("NAME Administrator PERMISSIONS 31 SAMACCOUNTNAME admin NAME Normal PERMISSIONS 14 SAMACCOUNTNAME anna NAME Restricted PERMISSIONS 0 SAMACCOUNTNAME ben", Sql(cMembers));
            // Only a login within the last 30 days counts: anna's 3 days pass and ben's 60 do not.
            Assert.Equal("SAMACCOUNTNAME anna", Sql("select samaccountname from AdAccounts where dateadd(30 day to lastlogin) >= cast('NOW' as timestamp);"));

            // A second run only updates the schema.
            Assert.Equal(0, Setup("/CREATEORUPDATEFIREBIRD"));
            // A second run adds no roles and no memberships, so counts and members match the first
            // run.
            Assert.Equal("COUNT 3", Sql("select count(*) from Roles;"));
            Assert.Equal("NAME Administrator PERMISSIONS 31 SAMACCOUNTNAME admin NAME Normal PERMISSIONS 14 SAMACCOUNTNAME anna NAME Restricted PERMISSIONS 0 SAMACCOUNTNAME ben", Sql(cMembers));
        }

        [Fact]
        public void UpdateAppInfoWritesTheVersionAndADemoUpgradeResetsTheLogins()
        {
            StoredSetup("Full");
            File.WriteAllText(Path.Combine(mData, "SpaceObServerWebAccessUsers.xml"),
                "<Users><User sid=\"S-1-5-21-1004336348-1177238915-682003330-1001\" SamAccountName=\"anna\" timestamp=\"" + Stamp(3) + "\" ShowUserDataOnly=\"false\" /></Users>");
            Assert.Equal(0, Setup("/CREATEORUPDATEFIREBIRD"));
            // The stored setup is rewritten as Demo only after the database exists, so the next
            // run sees a Demo install.
            StoredSetup("Demo");

            Assert.Equal(0, Setup("/UPDATEAPPINFO"));

            string lStored = File.ReadAllText(Path.Combine(mData, "StoredSetup.xml"));
            Assert.Contains("version=\"" + AppModel.FullVersionNumber + "\"", lStored);
            Assert.Contains("buildtarget=\"Full\"", lStored);
            // After the run the stored build target reads Full and no account keeps a last login,
            // not even anna's from the import.
            Assert.Equal("COUNT 0", Sql("select count(*) from AdAccounts where lastlogin is not null;"));
        }
    }
}
