using System;
using System.IO;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.Tests
{
    // Points the web app's data folder and the scanning-server stand-in at a fresh temp folder, once per test run.
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "cysaren-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Root);
            // What an ASP.NET host sets for the site's application folder; Forms authentication reads it.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", Root + Path.DirectorySeparatorChar);
            Environment.SetEnvironmentVariable("SPACEOBSERVER_DATA", Path.Combine(Root, "sos"));
            AppModel.DataRoot = Path.Combine(Root, "data");
            SpaceObServer.ScanStore.SetRegistered(true);
            WebAccessConfig.ReadOrCreateDefaultXml();
        }

        public static void Init() { }

        // A port nothing listens on at the moment.
        public static int FreePort()
        {
            var lListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((System.Net.IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return lPort;
        }

        public static string NewFolder(string pName)
        {
            string lFolder = Path.Combine(Root, pName);
            Directory.CreateDirectory(lFolder);
            return lFolder;
        }
    }
}
