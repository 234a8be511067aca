/*
 * Sets up trial licensing by configuring the shared Trial singleton, writing one registry value
 * and then calling its Install.
 */
using Microsoft.Win32;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public static class Demo
    {
        public const int cTrialPeriod = 30;
        public const string cPathToEncSerialKey = @"Software\CYSAREN Software\SpaceObServer Web Access";

        /// <summary>
        /// Stored as the value data written under PathToEncSerialKey in the local machine hive.
        /// </summary>
        private const string _serial =
            @"Software\Microsoft\Windows\CurrentVersion\Explorer" +
            ":YSIZEPTHKWA";

        public const int cMaxDemoUsers = 10;

        public static void Install()
        {
            Trial instance = Trial.Instance;
            instance.AppName = "SpaceObServer Web Access";
            instance.UseHKeyLM = true;
            instance.PathToEncSerialKey = cPathToEncSerialKey;
            instance.SupportEmail = "support@vendor.example";
            instance.EncSerialKey = string.Empty;
            instance.TrialPeriod = cTrialPeriod;
            instance.Force64BitHive = true;
            // Creates the key if it is absent and writes _serial under the value name held in
            // EncSerialKey, before Install runs.
            Microsoft.Win32.Registry.LocalMachine.
                CreateSubKey(instance.PathToEncSerialKey).
                SetValue(instance.EncSerialKey, _serial);
            instance.Install();
        }
    }
}
