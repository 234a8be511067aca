using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Cysaren.Reflection
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// The user settings of the running program: the static Default of the entry assembly's settings class, or null
        /// where there is none (a web application has no entry assembly).
        /// </summary>
        public static ApplicationSettingsBase UserSettings
        {
            get
            {
                Assembly lEntry = Assembly.GetEntryAssembly();
                if (lEntry == null)
                {
                    return null;
                }

                Type lSettingsType = lEntry.GetTypes().FirstOrDefault(t => typeof(ApplicationSettingsBase).IsAssignableFrom(t) && !t.IsAbstract);
                PropertyInfo lDefault = lSettingsType?.GetProperty("Default", BindingFlags.Public | BindingFlags.Static);
                return lDefault?.GetValue(null) as ApplicationSettingsBase;
            }
        }

        /// <summary>
        /// Adds a user-scoped setting of the given type, stored as XML by the settings' own provider.
        /// </summary>
        public static void CreateAndAddSetting(string pName, Type pType, ApplicationSettingsBase pSettings)
        {
            SettingsProvider lProvider = pSettings.Providers.Cast<SettingsProvider>().FirstOrDefault() ?? new LocalFileSettingsProvider();
            var lAttributes = new SettingsAttributeDictionary();
            var lUserScope = new UserScopedSettingAttribute();
            lAttributes.Add(lUserScope.TypeId, lUserScope);
            var lProperty = new SettingsProperty(pName, pType, lProvider, false, null, SettingsSerializeAs.Xml, lAttributes, false, false);
            pSettings.Properties.Add(lProperty);
        }
    }
}
