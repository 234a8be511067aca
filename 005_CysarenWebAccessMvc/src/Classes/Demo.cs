using Cysaren.Utils.WPF;
using Microsoft.Win32;

namespace Cysaren.WebAccessMvc.Classes;

/// <summary>
/// Usage demo procedures for SpaceObServer Web Access
/// </summary>
public static class Demo
{
    public const int cTrialPeriod = 30;

    /// <summary>
    /// Path where the encrypted serial number will be expected
    /// </summary>
    public const string cPathToEncSerialKey = @"Software\CYSAREN Software\SpaceObServer Web Access";

    private const string cPathToHiddenKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer:WAPosition";

    /// <summary>
    /// Maximum demo users who can work parallel on the same server
    /// </summary>
    public const int cMaxDemoUsers = 10;

    /// <summary>
    /// Demo installation
    /// </summary>
    public static void Install()
    {
        var trial = Trial.Instance;
        trial.AppName = "SpaceObServer Web Access";
        trial.UseHKeyLM = true;
        trial.PathToEncSerialKey = cPathToEncSerialKey;
        trial.SupportEmail = "support@vendor.example";
        trial.EncSerialKey = string.Empty;
        trial.TrialPeriod = cTrialPeriod;
        trial.Force64BitHive = true;
        var regKey = Registry.LocalMachine.CreateSubKey(
                trial.PathToEncSerialKey);
        regKey.SetValue(trial.EncSerialKey, cPathToHiddenKey);

        trial.Install();
    }
}
