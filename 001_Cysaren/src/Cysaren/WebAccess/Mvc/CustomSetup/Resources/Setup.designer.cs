namespace Cysaren.WebAccess.Mvc.CustomSetup.Resources
{
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class Setup
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Setup()
        {
        }

        internal static global::System.Resources.ResourceManager GetResourceManager()
        {
            if ((resourceMan == null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cysaren.WebAccess.Mvc.CustomSetup.Resources.Setup", typeof(Setup).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }

        internal static global::System.Globalization.CultureInfo GetCulture()
        {
            return resourceCulture;
        }

        internal static void SetCulture(global::System.Globalization.CultureInfo culture)
        {
            resourceCulture = culture;
        }

        internal static string GetAddToAdminRole()
        {
            return GetResourceManager().GetString("AddToAdminRole", resourceCulture);
        }

        internal static string GetAddToAnExistentWebSite()
        {
            return GetResourceManager().GetString("AddToAnExistentWebSite", resourceCulture);
        }

        internal static string GetAdminBackendDescription()
        {
            return GetResourceManager().GetString("AdminBackendDescription", resourceCulture);
        }

        internal static string GetAdminBackendIsAccessibleViaUrl()
        {
            return GetResourceManager().GetString("AdminBackendIsAccessibleViaUrl", resourceCulture);
        }

        internal static string GetAdministratorGroupWarning()
        {
            return GetResourceManager().GetString("AdministratorGroupWarning", resourceCulture);
        }

        internal static string GetAllRequiredWFeaturesEnabled()
        {
            return GetResourceManager().GetString("AllRequiredWFeaturesEnabled", resourceCulture);
        }

        internal static string GetAllUsers()
        {
            return GetResourceManager().GetString("AllUsers", resourceCulture);
        }

        internal static string GetAnErrorOccured()
        {
            return GetResourceManager().GetString("AnErrorOccured", resourceCulture);
        }

        internal static string GetAppAccessibleViaFollowingUrl()
        {
            return GetResourceManager().GetString("AppAccessibleViaFollowingUrl", resourceCulture);
        }

        internal static string GetAppExistWannaApply()
        {
            return GetResourceManager().GetString("AppExistWannaApply", resourceCulture);
        }

        internal static string GetAppIsAccessibleViaUrl()
        {
            return GetResourceManager().GetString("AppIsAccessibleViaUrl", resourceCulture);
        }

        internal static string GetApplicationName()
        {
            return GetResourceManager().GetString("ApplicationName", resourceCulture);
        }

        internal static string GetApply()
        {
            return GetResourceManager().GetString("Apply", resourceCulture);
        }

        internal static string GetApplySelection()
        {
            return GetResourceManager().GetString("ApplySelection", resourceCulture);
        }

        internal static string GetAppnameSetup()
        {
            return GetResourceManager().GetString("AppnameSetup", resourceCulture);
        }

        internal static string GetAskUserToApplyApplicationPoolIdentity()
        {
            return GetResourceManager().GetString("AskUserToApplyApplicationPoolIdentity", resourceCulture);
        }

        internal static string GetBinding()
        {
            return GetResourceManager().GetString("Binding", resourceCulture);
        }

        internal static string GetBlank()
        {
            return GetResourceManager().GetString("Blank", resourceCulture);
        }

        internal static string GetBrackets()
        {
            return GetResourceManager().GetString("Brackets", resourceCulture);
        }

        internal static string GetCancel()
        {
            return GetResourceManager().GetString("Cancel", resourceCulture);
        }

        internal static string GetCancelSetup()
        {
            return GetResourceManager().GetString("CancelSetup", resourceCulture);
        }

        internal static string GetCannotCreateFolderStructForLogs()
        {
            return GetResourceManager().GetString("CannotCreateFolderStructForLogs", resourceCulture);
        }

        internal static string GetCannotFindSoSAtPath()
        {
            return GetResourceManager().GetString("CannotFindSoSAtPath", resourceCulture);
        }

        internal static string GetCannotRegisterSoS()
        {
            return GetResourceManager().GetString("CannotRegisterSoS", resourceCulture);
        }

        internal static string GetCheckingDots()
        {
            return GetResourceManager().GetString("CheckingDots", resourceCulture);
        }

        internal static string GetCheckingRequiredWindowsFeatures()
        {
            return GetResourceManager().GetString("CheckingRequiredWindowsFeatures", resourceCulture);
        }

        internal static string GetColon()
        {
            return GetResourceManager().GetString("Colon", resourceCulture);
        }

        internal static string GetConfigureTheWebSite()
        {
            return GetResourceManager().GetString("ConfigureTheWebSite", resourceCulture);
        }

        internal static string GetConfirm()
        {
            return GetResourceManager().GetString("Confirm", resourceCulture);
        }

        internal static string GetConnectionstring()
        {
            return GetResourceManager().GetString("Connectionstring", resourceCulture);
        }

        internal static string GetCopyUrlToClipboard()
        {
            return GetResourceManager().GetString("CopyUrlToClipboard", resourceCulture);
        }

        internal static string GetCouldNotFindDismAtPath()
        {
            return GetResourceManager().GetString("CouldNotFindDismAtPath", resourceCulture);
        }

        internal static string GetCouldNotReadStoredSetupFile()
        {
            return GetResourceManager().GetString("CouldNotReadStoredSetupFile", resourceCulture);
        }

        internal static string GetCouldNotSetPermissionsForApppoolUser()
        {
            return GetResourceManager().GetString("CouldNotSetPermissionsForApppoolUser", resourceCulture);
        }

        internal static string GetCouldNotUpdateStoredSetupInformation()
        {
            return GetResourceManager().GetString("CouldNotUpdateStoredSetupInformation", resourceCulture);
        }

        internal static string GetCouldNotUpdateTheApplicationPoolIdentity()
        {
            return GetResourceManager().GetString("CouldNotUpdateTheApplicationPoolIdentity", resourceCulture);
        }

        internal static string GetCouldNotWarmupApp()
        {
            return GetResourceManager().GetString("CouldNotWarmupApp", resourceCulture);
        }

        internal static string GetCreateNewWebSite()
        {
            return GetResourceManager().GetString("CreateNewWebSite", resourceCulture);
        }

        internal static string GetCreateOleInstance()
        {
            return GetResourceManager().GetString("CreateOleInstance", resourceCulture);
        }

        internal static string GetDelete()
        {
            return GetResourceManager().GetString("Delete", resourceCulture);
        }

        internal static string GetDeleteApplicationSettings()
        {
            return GetResourceManager().GetString("DeleteApplicationSettings", resourceCulture);
        }

        internal static string GetDescriptionAdminBackend()
        {
            return GetResourceManager().GetString("DescriptionAdminBackend", resourceCulture);
        }

        internal static string GetDescriptionChangeKeyDialog()
        {
            return GetResourceManager().GetString("DescriptionChangeKeyDialog", resourceCulture);
        }

        internal static string GetDescriptionDatabaseConfig()
        {
            return GetResourceManager().GetString("DescriptionDatabaseConfig", resourceCulture);
        }

        internal static string GetDescriptionHelpShortCut()
        {
            return GetResourceManager().GetString("DescriptionHelpShortCut", resourceCulture);
        }

        internal static string GetDescriptionShowAdminRoleConfig()
        {
            return GetResourceManager().GetString("DescriptionShowAdminRoleConfig", resourceCulture);
        }

        internal static string GetDesktopHeapCouldNotIncreased()
        {
            return GetResourceManager().GetString("DesktopHeapCouldNotIncreased", resourceCulture);
        }

        internal static string GetDisposeOleInstance()
        {
            return GetResourceManager().GetString("DisposeOleInstance", resourceCulture);
        }

        internal static string GetDoYouWantToCancelTheSetup()
        {
            return GetResourceManager().GetString("DoYouWantToCancelTheSetup", resourceCulture);
        }

        internal static string GetDoYouWantToSendTheErrorReport()
        {
            return GetResourceManager().GetString("DoYouWantToSendTheErrorReport", resourceCulture);
        }

        internal static string GetEnabled()
        {
            return GetResourceManager().GetString("Enabled", resourceCulture);
        }

        internal static string GetEnablingDots()
        {
            return GetResourceManager().GetString("EnablingDots", resourceCulture);
        }

        internal static string GetEnablingWindowsFeatures()
        {
            return GetResourceManager().GetString("EnablingWindowsFeatures", resourceCulture);
        }

        internal static string GetError()
        {
            return GetResourceManager().GetString("Error", resourceCulture);
        }

        internal static string GetErrorDism64bit()
        {
            return GetResourceManager().GetString("ErrorDism64bit", resourceCulture);
        }

        internal static string GetErrorInvalidSamAccountNameMessage()
        {
            return GetResourceManager().GetString("ErrorInvalidSamAccountNameMessage", resourceCulture);
        }

        internal static string GetErrorOccuredApplyAppPool()
        {
            return GetResourceManager().GetString("ErrorOccuredApplyAppPool", resourceCulture);
        }

        internal static string GetErrorWhileActivatingAnonymAuth()
        {
            return GetResourceManager().GetString("ErrorWhileActivatingAnonymAuth", resourceCulture);
        }

        internal static string GetErrorWhileAddingBindingsToSite()
        {
            return GetResourceManager().GetString("ErrorWhileAddingBindingsToSite", resourceCulture);
        }

        internal static string GetErrorWhileCreatingAppPool()
        {
            return GetResourceManager().GetString("ErrorWhileCreatingAppPool", resourceCulture);
        }

        internal static string GetErrorWhileCreatingTheApp()
        {
            return GetResourceManager().GetString("ErrorWhileCreatingTheApp", resourceCulture);
        }

        internal static string GetErrorWhileCreatingTheWebSite()
        {
            return GetResourceManager().GetString("ErrorWhileCreatingTheWebSite", resourceCulture);
        }

        internal static string GetErrorWhileDisablingSSL()
        {
            return GetResourceManager().GetString("ErrorWhileDisablingSSL", resourceCulture);
        }

        internal static string GetErrorWhileInstallingCerfiticates()
        {
            return GetResourceManager().GetString("ErrorWhileInstallingCerfiticates", resourceCulture);
        }

        internal static string GetErrorWhileRecycleAppPool()
        {
            return GetResourceManager().GetString("ErrorWhileRecycleAppPool", resourceCulture);
        }

        internal static string GetErrorWhileSearchingInAD()
        {
            return GetResourceManager().GetString("ErrorWhileSearchingInAD", resourceCulture);
        }

        internal static string GetExistantWebsite()
        {
            return GetResourceManager().GetString("existantWebsite", resourceCulture);
        }

        internal static string GetExistingWebsiteRequired()
        {
            return GetResourceManager().GetString("ExistingWebsiteRequired", resourceCulture);
        }

        internal static string GetForwardSlash()
        {
            return GetResourceManager().GetString("ForwardSlash", resourceCulture);
        }

        internal static string GetFound()
        {
            return GetResourceManager().GetString("Found", resourceCulture);
        }

        internal static string GetGrantLogin()
        {
            return GetResourceManager().GetString("GrantLogin", resourceCulture);
        }

        internal static string GetGroupOrUserNotFound()
        {
            return GetResourceManager().GetString("GroupOrUserNotFound", resourceCulture);
        }

        internal static string GetHintForTroubleshootDocument()
        {
            return GetResourceManager().GetString("HintForTroubleshootDocument", resourceCulture);
        }

        internal static string GetHintToReadTheQuickstart()
        {
            return GetResourceManager().GetString("HintToReadTheQuickstart", resourceCulture);
        }

        internal static string GetHintWhenLoginThenLicenseIsUsedUp()
        {
            return GetResourceManager().GetString("HintWhenLoginThenLicenseIsUsedUp", resourceCulture);
        }

        internal static string GetHostName()
        {
            return GetResourceManager().GetString("HostName", resourceCulture);
        }

        internal static string GetHostNameInvalidEnterValidHostname()
        {
            return GetResourceManager().GetString("HostNameInvalidEnterValidHostname", resourceCulture);
        }

        internal static string GetHttpsRecommendation()
        {
            return GetResourceManager().GetString("HttpsRecommendation", resourceCulture);
        }

        internal static string GetHyphen()
        {
            return GetResourceManager().GetString("Hyphen", resourceCulture);
        }

        internal static string GetInstallCerfiticatesWarning()
        {
            return GetResourceManager().GetString("InstallCerfiticatesWarning", resourceCulture);
        }

        internal static string GetInstallCertificatesAfterSetup()
        {
            return GetResourceManager().GetString("InstallCertificatesAfterSetup", resourceCulture);
        }

        internal static string GetInTheAdminBackendAGroupOrUserIsAbleToConfigureTheApplication()
        {
            return GetResourceManager().GetString("InTheAdminBackendAGroupOrUserIsAbleToConfigureTheApplication", resourceCulture);
        }

        internal static string GetInvalidBindingInformation()
        {
            return GetResourceManager().GetString("InvalidBindingInformation", resourceCulture);
        }

        internal static string GetInvalidBindingInformationDescription()
        {
            return GetResourceManager().GetString("InvalidBindingInformationDescription", resourceCulture);
        }

        internal static string GetInvalidHostname()
        {
            return GetResourceManager().GetString("InvalidHostname", resourceCulture);
        }

        internal static string GetInvalidSearchString()
        {
            return GetResourceManager().GetString("InvalidSearchString", resourceCulture);
        }

        internal static string GetInvalidUri()
        {
            return GetResourceManager().GetString("InvalidUri", resourceCulture);
        }

        internal static string GetIpAddress()
        {
            return GetResourceManager().GetString("IpAddress", resourceCulture);
        }

        internal static string GetIWillTryAgain()
        {
            return GetResourceManager().GetString("IWillTryAgain", resourceCulture);
        }

        internal static string GetLicenses()
        {
            return GetResourceManager().GetString("Licenses", resourceCulture);
        }

        internal static string GetMemberOfThisRole()
        {
            return GetResourceManager().GetString("MemberOfThisRole", resourceCulture);
        }

        internal static string GetName()
        {
            return GetResourceManager().GetString("Name", resourceCulture);
        }

        internal static string GetNext()
        {
            return GetResourceManager().GetString("Next", resourceCulture);
        }

        internal static string GetNoteLoginUsesUpLicense()
        {
            return GetResourceManager().GetString("NoteLoginUsesUpLicense", resourceCulture);
        }

        internal static string GetOK()
        {
            return GetResourceManager().GetString("OK", resourceCulture);
        }

        internal static string GetPleaseAddGroupsUsersToAdminRole()
        {
            return GetResourceManager().GetString("PleaseAddGroupsUsersToAdminRole", resourceCulture);
        }

        internal static string GetPleaseAddMinimumOneAccount()
        {
            return GetResourceManager().GetString("PleaseAddMinimumOneAccount", resourceCulture);
        }

        internal static string GetPleaseAddUsersOrGroupsToTheAdministratorRole()
        {
            return GetResourceManager().GetString("PleaseAddUsersOrGroupsToTheAdministratorRole", resourceCulture);
        }

        internal static string GetPleaseConfigureAValidBinding()
        {
            return GetResourceManager().GetString("PleaseConfigureAValidBinding", resourceCulture);
        }

        internal static string GetPleaseEnableListedWindowsFeatures()
        {
            return GetResourceManager().GetString("PleaseEnableListedWindowsFeatures", resourceCulture);
        }

        internal static string GetPleaseEnterAWebSiteName()
        {
            return GetResourceManager().GetString("PleaseEnterAWebSiteName", resourceCulture);
        }

        internal static string GetPleaseEnterHostnameOrSelectIpAddress()
        {
            return GetResourceManager().GetString("PleaseEnterHostnameOrSelectIpAddress", resourceCulture);
        }

        internal static string GetPleaseReinstallTheApp()
        {
            return GetResourceManager().GetString("PleaseReinstallTheApp", resourceCulture);
        }

        internal static string GetPleaseSelectGroupOrUserForAdminBackend()
        {
            return GetResourceManager().GetString("PleaseSelectGroupOrUserForAdminBackend", resourceCulture);
        }

        internal static string GetPleaseUseInstallStepsToSetPermissionsManually()
        {
            return GetResourceManager().GetString("PleaseUseInstallStepsToSetPermissionsManually", resourceCulture);
        }

        internal static string GetPleaseUseTheAdministratorBackendToConfigureTheAccess()
        {
            return GetResourceManager().GetString("PleaseUseTheAdministratorBackendToConfigureTheAccess", resourceCulture);
        }

        internal static string GetPleaseWaitDotted()
        {
            return GetResourceManager().GetString("PleaseWaitDotted", resourceCulture);
        }

        internal static string GetPort()
        {
            return GetResourceManager().GetString("Port", resourceCulture);
        }

        internal static string GetProductNameSetup()
        {
            return GetResourceManager().GetString("ProductNameSetup", resourceCulture);
        }

        internal static string GetQuickstart()
        {
            return GetResourceManager().GetString("Quickstart", resourceCulture);
        }

        internal static string GetRadioCustomWebsite()
        {
            return GetResourceManager().GetString("radioCustomWebsite", resourceCulture);
        }

        internal static string GetRadioExistantWebSite()
        {
            return GetResourceManager().GetString("radioExistantWebSite", resourceCulture);
        }

        internal static string GetRecyclingAppPool()
        {
            return GetResourceManager().GetString("RecyclingAppPool", resourceCulture);
        }

        internal static string GetRegASPNETwithIISFailed()
        {
            return GetResourceManager().GetString("RegASPNETwithIISFailed", resourceCulture);
        }

        internal static string GetRegistryKeyNotFound()
        {
            return GetResourceManager().GetString("RegistryKeyNotFound", resourceCulture);
        }

        internal static string GetRemove()
        {
            return GetResourceManager().GetString("Remove", resourceCulture);
        }

        internal static string GetRemoveFromList()
        {
            return GetResourceManager().GetString("RemoveFromList", resourceCulture);
        }

        internal static string GetSearch()
        {
            return GetResourceManager().GetString("Search", resourceCulture);
        }

        internal static string GetSearchAGroupOrUserInTheActiveDirectory()
        {
            return GetResourceManager().GetString("SearchAGroupOrUserInTheActiveDirectory", resourceCulture);
        }

        internal static string GetSearchGroupOrUserInActiveDirectory()
        {
            return GetResourceManager().GetString("SearchGroupOrUserInActiveDirectory", resourceCulture);
        }

        internal static string GetSearchGroupOrUserInAd()
        {
            return GetResourceManager().GetString("SearchGroupOrUserInAd", resourceCulture);
        }

        internal static string GetSearchingMessage()
        {
            return GetResourceManager().GetString("SearchingMessage", resourceCulture);
        }

        internal static string GetSecurity()
        {
            return GetResourceManager().GetString("Security", resourceCulture);
        }

        internal static string GetSelectGroupOrUserForAdminBackend()
        {
            return GetResourceManager().GetString("SelectGroupOrUserForAdminBackend", resourceCulture);
        }

        internal static string GetSetupTitle()
        {
            return GetResourceManager().GetString("SetupTitle", resourceCulture);
        }

        internal static string GetSid()
        {
            return GetResourceManager().GetString("Sid", resourceCulture);
        }

        internal static string GetSpaceObServerWebAccess()
        {
            return GetResourceManager().GetString("SpaceObServerWebAccess", resourceCulture);
        }

        internal static string GetSuccessfullRegASPNETwithIIS()
        {
            return GetResourceManager().GetString("SuccessfullRegASPNETwithIIS", resourceCulture);
        }

        internal static string GetTheAdminBackendIsAccessibleViaFollowingUrl()
        {
            return GetResourceManager().GetString("TheAdminBackendIsAccessibleViaFollowingUrl", resourceCulture);
        }

        internal static string GetTheAdministratorBackendIsAccessibleViaTheFollowingUrl()
        {
            return GetResourceManager().GetString("TheAdministratorBackendIsAccessibleViaTheFollowingUrl", resourceCulture);
        }

        internal static string GetTheBindingAlreadyExists()
        {
            return GetResourceManager().GetString("TheBindingAlreadyExists", resourceCulture);
        }

        internal static string GetTheSetup()
        {
            return GetResourceManager().GetString("TheSetup", resourceCulture);
        }

        internal static string GetTheSiteNameCannotContainTheFollowingCharacters()
        {
            return GetResourceManager().GetString("TheSiteNameCannotContainTheFollowingCharacters", resourceCulture);
        }

        internal static string GetTheWebAccessIsAccessibleViaTheFollowingUrl()
        {
            return GetResourceManager().GetString("TheWebAccessIsAccessibleViaTheFollowingUrl", resourceCulture);
        }

        internal static string GetToApp()
        {
            return GetResourceManager().GetString("ToApp", resourceCulture);
        }

        internal static string GetToWebSite()
        {
            return GetResourceManager().GetString("ToWebSite", resourceCulture);
        }

        internal static string GetTroubleshoot()
        {
            return GetResourceManager().GetString("Troubleshoot", resourceCulture);
        }

        internal static new string GetType()
        {
            return GetResourceManager().GetString("Type", resourceCulture);
        }

        internal static string GetTypedWrongDomain()
        {
            return GetResourceManager().GetString("TypedWrongDomain", resourceCulture);
        }

        internal static string GetUnableToLoadFile()
        {
            return GetResourceManager().GetString("UnableToLoadFile", resourceCulture);
        }

        internal static string GetUnderscoreWarningInHostname()
        {
            return GetResourceManager().GetString("UnderscoreWarningInHostname", resourceCulture);
        }

        internal static string GetUnhandledExceptionOccured()
        {
            return GetResourceManager().GetString("UnhandledExceptionOccured", resourceCulture);
        }

        internal static string GetWantToGrantAccessToOnlyAdministrator()
        {
            return GetResourceManager().GetString("WantToGrantAccessToOnlyAdministrator", resourceCulture);
        }

        internal static string GetWarning()
        {
            return GetResourceManager().GetString("Warning", resourceCulture);
        }

        internal static string GetWarningCannotFindLoggedInUserAccountInAdOrLocalMachine()
        {
            return GetResourceManager().GetString("WarningCannotFindLoggedInUserAccountInAdOrLocalMachine", resourceCulture);
        }

        internal static string GetWarningCurrentWindowsUserHasNoAccess()
        {
            return GetResourceManager().GetString("WarningCurrentWindowsUserHasNoAccess", resourceCulture);
        }

        internal static string GetWarningLoginLicenseUsedUp()
        {
            return GetResourceManager().GetString("WarningLoginLicenseUsedUp", resourceCulture);
        }

        internal static string GetWebSite()
        {
            return GetResourceManager().GetString("WebSite", resourceCulture);
        }

        internal static string GetWebsiteExistsMessage()
        {
            return GetResourceManager().GetString("WebsiteExistsMessage", resourceCulture);
        }

        internal static string GetWebsiteName()
        {
            return GetResourceManager().GetString("websitename", resourceCulture);
        }

        internal static string GetWebSitesComboLabel()
        {
            return GetResourceManager().GetString("webSitesComboLabel", resourceCulture);
        }

        internal static string GetYouSIDWrongFormat()
        {
            return GetResourceManager().GetString("YouSIDWrongFormat", resourceCulture);
        }
    }
}
