/*
 * Lists Windows optional features and enables one by running dism from Program.PathToDism.
 * SyncStateFrom looks a feature up in the cached list from GetAllFeatures, which runs dism once
 * and parses its table output. Output is gathered by OnOutputReceived into the static outputLines
 * buffer, which is cleared at the start of each RunDismWithOutput call. EnableFeature checks the
 * name, runs dism without that cache and logs its output and exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Cysaren.WebAccess.Mvc.CustomSetup;

internal class DismFeature
{
  private static List<DismFeature> cachedFeatures;
  private readonly string featureName;
  private readonly string displayName;
  private readonly string description;
  private string state;
  public string GetFeatureName() => this.featureName;

  public string GetDisplayName() => this.displayName;

  public string GetDescription() => this.description;

  public string GetState() => this.state;

  public void SetState(string value) => this.state = value;

  /// <summary>
  /// Copies the state of the listed feature whose name equals the target's. The comparison is
  /// ordinal and case-sensitive. With no match the target's state is left as it was, and with
  /// duplicate names the last one wins.
  /// </summary>
  public static DismFeature SyncStateFrom(DismFeature target)
  {
    foreach (DismFeature feature in DismFeature.GetAllFeatures())
    {
      if (feature.GetFeatureName() == target.GetFeatureName())
        target.SetState(feature.GetState());
    }
    return target;
  }

  private static List<DismFeature> GetAllFeatures()
  {
    // The dism query runs once per process; later calls reuse this list, so a feature enabled
    // afterwards still shows its old state here. The list is kept only once dism has answered, so
    // a failed query is run again on the next call.
    if (DismFeature.cachedFeatures != null)
      return DismFeature.cachedFeatures;
    List<string> lines = DismFeature.RunDismWithOutput("/online /Get-Features /English /Format:Table");
    DismFeature.cachedFeatures = new List<DismFeature>();
    foreach (string line in lines)
    {
      // The output event delivers a null line when the stream ends, and OnOutputReceived stores it
      // as is.
      if (line != null)
      {
        // Only rows with exactly one bar are kept: "NetFx3 | Enabled" gives name "NetFx3" and
        // state "Enabled", while blank or unbarred lines are skipped.
        string[] strArray = line.Split('|');
        if (strArray.Length != 2)
          continue;
        DismFeature.cachedFeatures.Add(new DismFeature(strArray[0].Trim(), strArray[1].Trim()));
      }
    }
    return DismFeature.cachedFeatures;
  }

  public DismFeature()
  {
  }

  public DismFeature(string featureName, string displayName, string description)
  {
    this.featureName = featureName;
    this.displayName = displayName;
    this.description = description;
  }

  /// <summary>
  /// Used for parsed table rows, so display name and description stay null.
  /// </summary>
  public DismFeature(string featureName, string state)
  {
    this.featureName = featureName;
    this.SetState(state);
  }

  private static List<string> RunDismWithOutput(string arguments)
  {
    string path2 = Program.PathToDism;
    string str = path2;
    if (str == null || !File.Exists(str))
      throw new DismNotFoundException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Could not find dism at path: {0}", str));
    using (Process process = new Process())
    {
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.CreateNoWindow = true;
      process.StartInfo.StandardOutputEncoding = Encoding.GetEncoding(437);
      process.StartInfo.RedirectStandardOutput = true;
      process.StartInfo.FileName = str;
      process.StartInfo.Arguments = arguments;
      process.OutputDataReceived += new DataReceivedEventHandler(DismFeature.OnOutputReceived);
      process.Start();
      // Cleared after Start but before reading begins, so only this run's lines are collected.
      DismFeature.outputLines.Clear();
      process.BeginOutputReadLine();
      // The wait is capped at two minutes; a dism still running then is stopped. Once it has ended,
      // the wait without a limit lets the asynchronous reader deliver the last lines, and ExitCode
      // can be read.
      if (!process.WaitForExit(120000))
        process.Kill();
      process.WaitForExit();
      try
      {
        // Exit code 11 is turned into a DismNotFoundException, which is logged and then rethrown
        // to the caller.
        if (process.ExitCode == 11)
          throw new DismNotFoundException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Cysaren.WebAccess.Mvc.CustomSetup.Resources.Setup.qh(), process.ExitCode));
      }
      catch (DismNotFoundException ex)
      {
        Cysaren.WebAccessMvc.Classes.EventLogger.WriteException(ex);
        throw;
      }
      process.Close();
    }
    // The list returned is the shared buffer itself, not a copy, so the next call clears its
    // contents.
    return DismFeature.outputLines;
  }

  private static int RunDism(string arguments)
  {
    int num;
    string path2 = Program.PathToDism;
    string str = path2;
    if (str == null || !File.Exists(str))
      throw new DismNotFoundException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Could not find dism at path: {0}", str));
    using (Process process = new Process())
    {
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.CreateNoWindow = true;
      process.StartInfo.RedirectStandardOutput = true;
      process.StartInfo.FileName = str;
      process.StartInfo.Arguments = arguments;
      process.Start();
      // Reading all output before waiting lets dism finish writing, so it cannot stall on a full
      // pipe while this side waits.
      Cysaren.WebAccessMvc.Classes.EventLogger.Write(process.StandardOutput.ReadToEnd(), EventLogEntryType.Information);
      process.WaitForExit(120000);
      num = process.ExitCode;
    }
    return num;
  }

  internal static void OnOutputReceived(object sender, DataReceivedEventArgs args) => DismFeature.outputLines.Add(args.Data);

  public static void EnableFeature(string featureName)
  {
    // Allows only letters, digits, dot, underscore and hyphen, so the name cannot add further dism
    // arguments. "NetFx3" passes; "A B" fails on the space and only a warning is logged.
    if (featureName != null && !Regex.IsMatch(featureName, "^[A-Za-z0-9._-]*$"))
    {
      Cysaren.WebAccessMvc.Classes.EventLogger.Write("Could not enable feature with invalid name", EventLogEntryType.Warning);
      return;
    }
    int num = DismFeature.RunDism("/enable-feature /online /featurename:" + featureName);
    // Exit code 0 is logged as success; any other code is written into the message.
    Cysaren.WebAccessMvc.Classes.EventLogger.Write(num == 0 ? "Enabled feature " + featureName : "(Exit Code " + num.ToString() + ") Could not enable feature " + featureName, EventLogEntryType.Information);
  }

  private static List<string> outputLines = new List<string>();
}
