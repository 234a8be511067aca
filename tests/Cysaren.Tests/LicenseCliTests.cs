/*
 * Runs the example command-line program as a child process for each case, capturing its standard
 * output and exit code. Each case then checks which command the program reports as dispatched and
 * the code it exits with. Run starts the executable directly on Windows and through mono on other
 * platforms.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Cysaren.Tests
{
    // ProcessCommandLine reads Environment.CommandLine and ends the process, so each case runs the example CLI as a child.
    public class LicenseCliTests
    {
        static (int ExitCode, string Output) Run(string pArguments)
        {
            // The executable is expected in the test output folder, next to the test assembly.
            string lExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseCliExample.exe");
            bool lWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // Elsewhere mono gets the quoted executable path followed by the arguments, e.g.
            // "/query" becomes "\"…/LicenseCliExample.exe\" /query".
            var lInfo = new ProcessStartInfo(lWindows ? lExe : "mono", lWindows ? pArguments : "\"" + lExe + "\" " + pArguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var lProcess = Process.Start(lInfo))
            {
                // Output is read to the end before waiting, so a child that fills the pipe buffer
                // cannot block while the parent waits for it to exit.
                string lOutput = lProcess.StandardOutput.ReadToEnd();
                lProcess.WaitForExit();
                return (lProcess.ExitCode, lOutput);
            }
        }

        /// <summary>
        /// The expected text ends with a space after the command name, and register,
        /// registerOrQuery and query exit with 1 while the other two exit with 0.
        /// </summary>
        [Theory]
        [InlineData("/register", "dispatched: register ", 1)]
        [InlineData("/registerOrQuery", "dispatched: registerOrQuery ", 1)]
        [InlineData("/query", "dispatched: query ", 1)]
        [InlineData("/deregister", "dispatched: deregister ", 0)]
        [InlineData("/showRunningInstances", "dispatched: showRunningInstances ", 0)]
        public void DispatchesTheCommandAndExitsWithItsResult(string pArguments, string pExpected, int pExitCode)
        {
            var lResult = Run(pArguments);
            Assert.Contains(pExpected, lResult.Output);
            Assert.Equal(pExitCode, lResult.ExitCode);
        }

        [Fact]
        public void LanguageSwitchSetsTheUiCulture()
        {
            // The culture goes in with an underscore, de_DE, and is reported back in the
            // hyphenated form de-DE.
            Assert.Contains("dispatched: query (UI culture de-DE)", Run("/language de_DE /query").Output);
        }

        [Fact]
        public void NoCommandDispatchesNothingAndExitsZero()
        {
            var lResult = Run("");
            Assert.DoesNotContain("dispatched", lResult.Output);
            Assert.Equal(0, lResult.ExitCode);
        }
    }
}
