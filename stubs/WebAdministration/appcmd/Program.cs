// Stand-in for IIS's appcmd.exe: deletes application pools, applications and sites in the IIS stand-in's file.
using System;
using System.Linq;
using Microsoft.Web.Administration;

/// <summary>
/// Only the delete verb is handled, and only for application pools, applications and sites. The
/// real appcmd also takes verbs such as list, add and set; this stub answers those with the usage
/// text and exit code 1.
/// </summary>
static class Program
{
    const int cNotFound = 1168;

    static string Value(string[] pArgs, string pName)
    {
        string lArg = pArgs.FirstOrDefault(a => a.StartsWith("/" + pName + ":", StringComparison.OrdinalIgnoreCase));
        return lArg == null ? null : lArg.Substring(pName.Length + 2).Trim('"');
    }

    static int Main(string[] pArgs)
    {
        if (pArgs.Length < 2 || !pArgs[0].Equals("delete", StringComparison.OrdinalIgnoreCase))
        {
            Console.WriteLine("Usage: appcmd delete apppool /apppool.name:<pool> | app /app.name:<site>/<app> | site /site.name:<site>");
            return 1;
        }
        using (var lManager = new ServerManager())
        {
            string lObject = pArgs[1].ToLowerInvariant();
            if (lObject == "apppool")
            {
                ApplicationPool lPool = lManager.ApplicationPools[Value(pArgs, "apppool.name") ?? ""];
                if (lPool == null)
                    return NotFound("APPPOOL", Value(pArgs, "apppool.name"));
                lManager.ApplicationPools.Remove(lPool);
            }
            else if (lObject == "app")
            {
                string lName = Value(pArgs, "app.name") ?? "";
                int lSlash = lName.IndexOf('/');
                Site lSite = lSlash < 0 ? null : lManager.Sites[lName.Substring(0, lSlash)];
                Microsoft.Web.Administration.Application lApp = lSite == null ? null : lSite.Applications[lName.Substring(lSlash)];
                if (lApp == null)
                    return NotFound("APP", lName);
                lSite.Applications.Remove(lApp);
            }
            else if (lObject == "site")
            {
                Site lSite = lManager.Sites[Value(pArgs, "site.name") ?? ""];
                if (lSite == null)
                    return NotFound("SITE", Value(pArgs, "site.name"));
                lManager.Sites.Remove(lSite);
            }
            else
            {
                Console.WriteLine("ERROR ( message:Unknown object type {0}. )", pArgs[1]);
                return 1;
            }
            lManager.CommitChanges();
            Console.WriteLine("{0} object \"{1}\" deleted", pArgs[1].ToUpperInvariant(), Value(pArgs, lObject + ".name"));
            return 0;
        }
    }

    static int NotFound(string pType, string pName)
    {
        Console.WriteLine("ERROR ( message:Cannot find {0} object with identifier \"{1}\". )", pType, pName);
        return cNotFound;
    }
}
