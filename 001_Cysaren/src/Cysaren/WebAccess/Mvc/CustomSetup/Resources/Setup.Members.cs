/*
 * Adds string accessors to the resource class Setup for texts the setup shows. Each member makes
 * one ResourceManager.GetString call with the key written in it and with resourceCulture, and
 * nothing is cached, so every use repeats the lookup. When resourceCulture is null,
 * ResourceManager takes the current UI culture and falls back to the neutral resources. Some
 * members are properties and some are methods, so callers write Setup.Warning but
 * Setup.InstallationErrorMessage().
 */
namespace Cysaren.WebAccess.Mvc.CustomSetup.Resources
{
    // Members the setup calls that the generated part lacks; each reads the resource of its own name.
    internal partial class Setup
    {
        /// <summary>
        /// A property, read without parentheses; each read looks the text up again, so a change of
        /// resourceCulture shows at the next access.
        /// </summary>
        internal static string Warning => GetResourceManager().GetString("Warning", resourceCulture);
        internal static string BtnSave_Text => GetResourceManager().GetString("BtnSave_Text", resourceCulture);
        internal static string BttnApplySelected_Text => GetResourceManager().GetString("BttnApplySelected_Text", resourceCulture);
        internal static string BttnSearch_Text => GetResourceManager().GetString("BttnSearch_Text", resourceCulture);
        /// <summary>
        /// The string literal is the key, not the member name: renaming a member leaves the
        /// resource it reads unchanged, and renaming a resource needs the literal changed too.
        /// </summary>
        internal static string InitializeDynamicValues_btnOpenInBrowser => GetResourceManager().GetString("InitializeDynamicValues_btnOpenInBrowser", resourceCulture);
        internal static string SetDefaultSystemAdministrator_atLeastOneAdmin => GetResourceManager().GetString("SetDefaultSystemAdministrator_atLeastOneAdmin", resourceCulture);
        internal static string BttnSearch_Click_Searching => GetResourceManager().GetString("BttnSearch_Click_Searching", resourceCulture);
        internal static string Search_GetSearchResult_InvalidSearchString => GetResourceManager().GetString("Search_GetSearchResult_InvalidSearchString", resourceCulture);
        internal static string Search_GetSearchResult_NothingFound => GetResourceManager().GetString("Search_GetSearchResult_NothingFound", resourceCulture);
        internal static string BttnSearch_Click_ErrorOccured => GetResourceManager().GetString("BttnSearch_Click_ErrorOccured", resourceCulture);
        internal static string BuildInAdminIsNotAllowed => GetResourceManager().GetString("BuildInAdminIsNotAllowed", resourceCulture);
        internal static string Label_Warning_IsUserMemberOfInDomain => GetResourceManager().GetString("Label_Warning_IsUserMemberOfInDomain", resourceCulture);
        internal static string CheckIfCurrentUserIsMemberOf_CurrentUserNotFound => GetResourceManager().GetString("CheckIfCurrentUserIsMemberOf_CurrentUserNotFound", resourceCulture);
        internal static string ButtonCancel_Click_CancelSetup => GetResourceManager().GetString("ButtonCancel_Click_CancelSetup", resourceCulture);
        internal static string ButtonCancel_Click_Caption => GetResourceManager().GetString("ButtonCancel_Click_Caption", resourceCulture);
        internal static string NetBiosColumnName => GetResourceManager().GetString("NetBiosColumnName", resourceCulture);
        internal static string TypeColumnName => GetResourceManager().GetString("TypeColumnName", resourceCulture);
        internal static string DeleteSelected => GetResourceManager().GetString("DeleteSelected", resourceCulture);
        internal static string KeepCustomSettings => GetResourceManager().GetString("KeepCustomSettings", resourceCulture);
        /// <summary>
        /// ResourceManager matches keys case-sensitively unless IgnoreCase is set, so each literal
        /// must match the resource's name exactly, letter for letter.
        /// </summary>
        internal static string UninstalNoticeTitle => GetResourceManager().GetString("UninstalNoticeTitle", resourceCulture);
        internal static string AppPoolFoundMessage => GetResourceManager().GetString("AppPoolFoundMessage", resourceCulture);
        internal static string AppPoolFoundTitle => GetResourceManager().GetString("AppPoolFoundTitle", resourceCulture);
        /// <summary>
        /// From here on the members are methods; a call does the same single lookup as the
        /// properties above.
        /// </summary>
        internal static string InstallationErrorMessage() => GetResourceManager().GetString("InstallationErrorMessage", resourceCulture);
        /// <summary>
        /// The paragraph separator is a resource like any text, so it can differ from culture to
        /// culture.
        /// </summary>
        internal static string ParagraphSeparator() => GetResourceManager().GetString("ParagraphSeparator", resourceCulture);
        internal static string ContactSupportStaff() => GetResourceManager().GetString("ContactSupportStaff", resourceCulture);
        internal static string InstallationErrorCaption() => GetResourceManager().GetString("InstallationErrorCaption", resourceCulture);
        internal static string SetPermissionErrorMessageText() => GetResourceManager().GetString("SetPermissionErrorMessageText", resourceCulture);
        internal static string ContactSupportStaffText() => GetResourceManager().GetString("ContactSupportStaffText", resourceCulture);
        internal static string ErrorCaption() => GetResourceManager().GetString("ErrorCaption", resourceCulture);
        internal static string WriteSettingXmlToRegistryErrorText() => GetResourceManager().GetString("WriteSettingXmlToRegistryErrorText", resourceCulture);
        internal static string EnsureMinSetupRunFullyText() => GetResourceManager().GetString("EnsureMinSetupRunFullyText", resourceCulture);
        internal static string InstallationError() => GetResourceManager().GetString("InstallationError", resourceCulture);
        internal static string UpdateDifferentBigInstallationText() => GetResourceManager().GetString("UpdateDifferentBigInstallationText", resourceCulture);
        internal static string AppPoolIdentityErrorText() => GetResourceManager().GetString("AppPoolIdentityErrorText", resourceCulture);
        /// <summary>
        /// These read the resources under these short keys, in the same way as the members above.
        /// </summary>
        internal static string ow() => GetResourceManager().GetString("ow", resourceCulture);
        internal static string qf() => GetResourceManager().GetString("qf", resourceCulture);
        internal static string sh() => GetResourceManager().GetString("sh", resourceCulture);
        internal static string sa() => GetResourceManager().GetString("sa", resourceCulture);
        internal static string qk() => GetResourceManager().GetString("qk", resourceCulture);
        internal static string qh() => GetResourceManager().GetString("qh", resourceCulture);
        internal static string qe() => GetResourceManager().GetString("qe", resourceCulture);
        internal static string qd() => GetResourceManager().GetString("qd", resourceCulture);
        internal static string qb() => GetResourceManager().GetString("qb", resourceCulture);
        internal static string pw() => GetResourceManager().GetString("pw", resourceCulture);
        internal static string pf() => GetResourceManager().GetString("pf", resourceCulture);
        internal static string pe() => GetResourceManager().GetString("pe", resourceCulture);
        internal static string pd() => GetResourceManager().GetString("pd", resourceCulture);
        internal static string oz() => GetResourceManager().GetString("oz", resourceCulture);
        /// <summary>
        /// A key found in no resource set makes this member, like every one above, return null
        /// rather than throw.
        /// </summary>
        internal static string oi() => GetResourceManager().GetString("oi", resourceCulture);
    }
}
