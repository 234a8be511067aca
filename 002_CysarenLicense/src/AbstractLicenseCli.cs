/*
 * Runs one license action chosen from the process command line, then exits the process. An
 * optional /language switch first sets the UI culture; the first matching switch then calls an
 * operation a subclass supplies, and the exit code is 1 only when that operation returns false.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace Cysaren.License
{
    public abstract class AbstractLicenseCli : ILicenseCli
    {
        public void ProcessCommandLine()
        {
            var lParsedCommandLine = Environment.CommandLine;
            var lReturnValue = true;

            // Runs at most once, since every path through the body breaks.
            while (lParsedCommandLine.Contains("/language"))
            {
                // Only underscores work as separators: de_DE becomes de-DE, while en-US fails the
                // match and leaves the culture unchanged.
                var lLanguageRegex = Regex.Match(Environment.CommandLine, "/language (?<language>[a-zA-Z_]{2,7})(\\s|$)");

                if (!lLanguageRegex.Success)
                    break;

                var lCultureInfo = CultureInfo.GetCultureInfo(lLanguageRegex.Groups["language"].Value.Replace("_", "-"));
                Thread.CurrentThread.CurrentUICulture = lCultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = lCultureInfo;
                break;
            }

            // Order matters: Contains matches substrings, so /registerOrQuery must be tested
            // before /register.
            if (lParsedCommandLine.Contains("/registerOrQuery"))
                lReturnValue = RegisterOrQuery();
            else if (lParsedCommandLine.Contains("/register"))
                lReturnValue = Register();
            else if (lParsedCommandLine.Contains("/deregister"))
                Deregister();
            else if (lParsedCommandLine.Contains("/query"))
                lReturnValue = Query();
            else if (lParsedCommandLine.Contains("/showRunningInstances"))
                ShowRunningInstances();

            // An unrecognized command line, /deregister or /showRunningInstances all leave the
            // result true and exit with 0.
            Environment.Exit(lReturnValue == true ? 0 : 1);
        }

        #region Overridable methods

        public abstract void Deregister();
        public abstract bool Query();
        public abstract bool Register();
        public abstract bool RegisterOrQuery();
        protected abstract void ShowRunningInstances();

        #endregion
    }
}
