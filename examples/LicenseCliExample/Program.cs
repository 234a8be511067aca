using System;
using System.Globalization;
using Cysaren.License;

namespace LicenseCliExample
{
    // A licence command line as a caller writes one: each override says which command was dispatched.
    // It accepts no key and makes none, so a command that needs a valid licence answers false.
    class ExampleLicenseCli : AbstractLicenseCli
    {
        static bool Print(string pCommand)
        {
            Console.WriteLine("dispatched: {0} (UI culture {1})", pCommand, CultureInfo.CurrentUICulture.Name);
            return false;
        }

        public override void Deregister() { Print("deregister"); }
        public override bool Query() { return Print("query"); }
        public override bool Register() { return Print("register"); }
        public override bool RegisterOrQuery() { return Print("registerOrQuery"); }
        protected override void ShowRunningInstances() { Print("showRunningInstances"); }
    }

    static class Program
    {
        static void Main()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Console.WriteLine("exit code: {0}", Environment.ExitCode);
            new ExampleLicenseCli().ProcessCommandLine();
        }
    }
}
