namespace Talvifen.Locale
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx, embedded as
    /// "Talvifen.Locale.Resources.resources".
    /// </summary>
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new ResourceManager("Talvifen.Locale.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AddIdentityActivationCodeLabel { get { return ResourceManager.GetString("AddIdentityActivationCodeLabel", resourceCulture); } }
        internal static string AddIdentityActivationTitle { get { return ResourceManager.GetString("AddIdentityActivationTitle", resourceCulture); } }
        internal static string AddIdentityAddressLabel { get { return ResourceManager.GetString("AddIdentityAddressLabel", resourceCulture); } }
        internal static string AddIdentityIdentityProviderTitle { get { return ResourceManager.GetString("AddIdentityIdentityProviderTitle", resourceCulture); } }
        internal static string AddIdentityMenuItem { get { return ResourceManager.GetString("AddIdentityMenuItem", resourceCulture); } }
        internal static string AddIdentityNameLabel { get { return ResourceManager.GetString("AddIdentityNameLabel", resourceCulture); } }
        internal static string AddIdentitySerialNumberLabel { get { return ResourceManager.GetString("AddIdentitySerialNumberLabel", resourceCulture); } }
        internal static string AddIdentityTitle { get { return ResourceManager.GetString("AddIdentityTitle", resourceCulture); } }
        internal static string AdvancedMenuItem { get { return ResourceManager.GetString("AdvancedMenuItem", resourceCulture); } }
        internal static string AdvancedMessage { get { return ResourceManager.GetString("AdvancedMessage", resourceCulture); } }
        internal static string AdvancedTitle { get { return ResourceManager.GetString("AdvancedTitle", resourceCulture); } }
        internal static string ApplicationTitle { get { return ResourceManager.GetString("ApplicationTitle", resourceCulture); } }
        internal static string AskInternetCaption { get { return ResourceManager.GetString("AskInternetCaption", resourceCulture); } }
        internal static string AskInternetMessage { get { return ResourceManager.GetString("AskInternetMessage", resourceCulture); } }
        internal static string CancelMenuItem { get { return ResourceManager.GetString("CancelMenuItem", resourceCulture); } }
        internal static string CancelReactivateIdentityMessage { get { return ResourceManager.GetString("CancelReactivateIdentityMessage", resourceCulture); } }
        internal static string CancelReactivateIdentityTitle { get { return ResourceManager.GetString("CancelReactivateIdentityTitle", resourceCulture); } }
        internal static string ChangePINEntryMessage { get { return ResourceManager.GetString("ChangePINEntryMessage", resourceCulture); } }
        internal static string ChangePINTitle { get { return ResourceManager.GetString("ChangePINTitle", resourceCulture); } }
        internal static string ClearDefaultIdentityMenuItem { get { return ResourceManager.GetString("ClearDefaultIdentityMenuItem", resourceCulture); } }
        internal static string CloseMenuItem { get { return ResourceManager.GetString("CloseMenuItem", resourceCulture); } }
        internal static string CommunicationError { get { return ResourceManager.GetString("CommunicationError", resourceCulture); } }
        internal static string ConfirmPIN { get { return ResourceManager.GetString("ConfirmPIN", resourceCulture); } }
        internal static string CopyOtpMenuItem { get { return ResourceManager.GetString("CopyOtpMenuItem", resourceCulture); } }
        internal static string CopyRegistrationCodeMenuItem { get { return ResourceManager.GetString("CopyRegistrationCodeMenuItem", resourceCulture); } }
        internal static string CouldNotConnectToHost { get { return ResourceManager.GetString("CouldNotConnectToHost", resourceCulture); } }
        internal static string DefaultIdentityListValue { get { return ResourceManager.GetString("DefaultIdentityListValue", resourceCulture); } }
        internal static string DefaultIdentityText { get { return ResourceManager.GetString("DefaultIdentityText", resourceCulture); } }
        internal static string DeleteIdentityCaption { get { return ResourceManager.GetString("DeleteIdentityCaption", resourceCulture); } }
        internal static string DeleteIdentityMenuItem { get { return ResourceManager.GetString("DeleteIdentityMenuItem", resourceCulture); } }
        internal static string DeleteIdentityMessage { get { return ResourceManager.GetString("DeleteIdentityMessage", resourceCulture); } }
        internal static string DoneMenuItem { get { return ResourceManager.GetString("DoneMenuItem", resourceCulture); } }
        internal static string EditIdentityAddressLabel { get { return ResourceManager.GetString("EditIdentityAddressLabel", resourceCulture); } }
        internal static string EditIdentityConfirmCancelCaption { get { return ResourceManager.GetString("EditIdentityConfirmCancelCaption", resourceCulture); } }
        internal static string EditIdentityConfirmCancelMessage { get { return ResourceManager.GetString("EditIdentityConfirmCancelMessage", resourceCulture); } }
        internal static string EditIdentityEnablePINLabel { get { return ResourceManager.GetString("EditIdentityEnablePINLabel", resourceCulture); } }
        internal static string EditIdentityMenuItem { get { return ResourceManager.GetString("EditIdentityMenuItem", resourceCulture); } }
        internal static string EditIdentityNameLabel { get { return ResourceManager.GetString("EditIdentityNameLabel", resourceCulture); } }
        internal static string EditIdentitySerialNumberLabel { get { return ResourceManager.GetString("EditIdentitySerialNumberLabel", resourceCulture); } }
        internal static string ErrorFetchingConfigurationFile { get { return ResourceManager.GetString("ErrorFetchingConfigurationFile", resourceCulture); } }
        internal static string FlipClockFooter { get { return ResourceManager.GetString("FlipClockFooter", resourceCulture); } }
        internal static string FlipClockHeader { get { return ResourceManager.GetString("FlipClockHeader", resourceCulture); } }
        internal static string HelpBackMenuItem { get { return ResourceManager.GetString("HelpBackMenuItem", resourceCulture); } }
        internal static string HelpCloseMenuItem { get { return ResourceManager.GetString("HelpCloseMenuItem", resourceCulture); } }
        internal static string HostnameValidationFailed { get { return ResourceManager.GetString("HostnameValidationFailed", resourceCulture); } }
        internal static string IdentityListMenuTitle { get { return ResourceManager.GetString("IdentityListMenuTitle", resourceCulture); } }
        internal static string IdentityListTitle { get { return ResourceManager.GetString("IdentityListTitle", resourceCulture); } }
        internal static string IdentityNameTaken { get { return ResourceManager.GetString("IdentityNameTaken", resourceCulture); } }
        internal static string ImageDownloadErrorMessage { get { return ResourceManager.GetString("ImageDownloadErrorMessage", resourceCulture); } }
        internal static string IncorrectPIN { get { return ResourceManager.GetString("IncorrectPIN", resourceCulture); } }
        internal static string InfoMenuItem { get { return ResourceManager.GetString("InfoMenuItem", resourceCulture); } }
        internal static string InfoTitle { get { return ResourceManager.GetString("InfoTitle", resourceCulture); } }
        internal static string InsecurePIN { get { return ResourceManager.GetString("InsecurePIN", resourceCulture); } }
        internal static string InvalidActivationCode { get { return ResourceManager.GetString("InvalidActivationCode", resourceCulture); } }
        internal static string InvalidIdentityProviderName { get { return ResourceManager.GetString("InvalidIdentityProviderName", resourceCulture); } }
        internal static string InvalidSerialActivationMatch { get { return ResourceManager.GetString("InvalidSerialActivationMatch", resourceCulture); } }
        internal static string InvalidSerialNumber { get { return ResourceManager.GetString("InvalidSerialNumber", resourceCulture); } }
        internal static string LockedOutMessage { get { return ResourceManager.GetString("LockedOutMessage", resourceCulture); } }
        internal static string LockedOutTitle { get { return ResourceManager.GetString("LockedOutTitle", resourceCulture); } }
        internal static string Menu { get { return ResourceManager.GetString("Menu", resourceCulture); } }
        internal static string MoveIdentityDownMenuItem { get { return ResourceManager.GetString("MoveIdentityDownMenuItem", resourceCulture); } }
        internal static string MoveIdentityUpMenuItem { get { return ResourceManager.GetString("MoveIdentityUpMenuItem", resourceCulture); } }
        internal static string NetworkErrorTitle { get { return ResourceManager.GetString("NetworkErrorTitle", resourceCulture); } }
        internal static string NewIdentityRequiresPIN { get { return ResourceManager.GetString("NewIdentityRequiresPIN", resourceCulture); } }
        internal static string NewPinEntryTitle { get { return ResourceManager.GetString("NewPinEntryTitle", resourceCulture); } }
        internal static string NoTxt { get { return ResourceManager.GetString("NoTxt", resourceCulture); } }
        internal static string PINEntryMessage { get { return ResourceManager.GetString("PINEntryMessage", resourceCulture); } }
        internal static string PINEntryTitle { get { return ResourceManager.GetString("PINEntryTitle", resourceCulture); } }
        internal static string PINMismatch { get { return ResourceManager.GetString("PINMismatch", resourceCulture); } }
        internal static string PINRequiredBeforeChangeMessage { get { return ResourceManager.GetString("PINRequiredBeforeChangeMessage", resourceCulture); } }
        internal static string PinRequiredMessage { get { return ResourceManager.GetString("PinRequiredMessage", resourceCulture); } }
        internal static string PoweredBy { get { return ResourceManager.GetString("PoweredBy", resourceCulture); } }
        internal static string ReactivateIdentityMessage { get { return ResourceManager.GetString("ReactivateIdentityMessage", resourceCulture); } }
        internal static string ReactivateIdentityTitle { get { return ResourceManager.GetString("ReactivateIdentityTitle", resourceCulture); } }
        internal static string ReactivateMenuItem { get { return ResourceManager.GetString("ReactivateMenuItem", resourceCulture); } }
        internal static string ReactivatedMessage { get { return ResourceManager.GetString("ReactivatedMessage", resourceCulture); } }
        internal static string ReactivatedTitle { get { return ResourceManager.GetString("ReactivatedTitle", resourceCulture); } }
        internal static string RegistrationCodeHeader { get { return ResourceManager.GetString("RegistrationCodeHeader", resourceCulture); } }
        internal static string ReinitializeMenuItem { get { return ResourceManager.GetString("ReinitializeMenuItem", resourceCulture); } }
        internal static string SaveMenuItem { get { return ResourceManager.GetString("SaveMenuItem", resourceCulture); } }
        internal static string SetDefaultIdentityMenuItem { get { return ResourceManager.GetString("SetDefaultIdentityMenuItem", resourceCulture); } }
        internal static string Settings { get { return ResourceManager.GetString("Settings", resourceCulture); } }
        internal static string SettingsAutoLockLabel { get { return ResourceManager.GetString("SettingsAutoLockLabel", resourceCulture); } }
        internal static string SettingsChangePINLabel { get { return ResourceManager.GetString("SettingsChangePINLabel", resourceCulture); } }
        internal static string SettingsConfirmCancelCaption { get { return ResourceManager.GetString("SettingsConfirmCancelCaption", resourceCulture); } }
        internal static string SettingsConfirmCancelMessage { get { return ResourceManager.GetString("SettingsConfirmCancelMessage", resourceCulture); } }
        internal static string SettingsDefaultIdentityLabel { get { return ResourceManager.GetString("SettingsDefaultIdentityLabel", resourceCulture); } }
        internal static string SettingsIdentitiesLabel { get { return ResourceManager.GetString("SettingsIdentitiesLabel", resourceCulture); } }
        internal static string SettingsPINLockLabel { get { return ResourceManager.GetString("SettingsPINLockLabel", resourceCulture); } }
        internal static string SettingsPINProtectionLabel { get { return ResourceManager.GetString("SettingsPINProtectionLabel", resourceCulture); } }
        internal static string SettingsPinTimeout1Min { get { return ResourceManager.GetString("SettingsPinTimeout1Min", resourceCulture); } }
        internal static string SettingsPinTimeout2Min { get { return ResourceManager.GetString("SettingsPinTimeout2Min", resourceCulture); } }
        internal static string SettingsPinTimeout3Min { get { return ResourceManager.GetString("SettingsPinTimeout3Min", resourceCulture); } }
        internal static string SettingsPinTimeout4Min { get { return ResourceManager.GetString("SettingsPinTimeout4Min", resourceCulture); } }
        internal static string SettingsPinTimeout5Min { get { return ResourceManager.GetString("SettingsPinTimeout5Min", resourceCulture); } }
        internal static string SettingsTitle { get { return ResourceManager.GetString("SettingsTitle", resourceCulture); } }
        internal static string UnlockAppMenuItem { get { return ResourceManager.GetString("UnlockAppMenuItem", resourceCulture); } }
        internal static string UnlockAppMessage { get { return ResourceManager.GetString("UnlockAppMessage", resourceCulture); } }
        internal static string UnlockAppMessagePlural { get { return ResourceManager.GetString("UnlockAppMessagePlural", resourceCulture); } }
        internal static string UnlockAppTitle { get { return ResourceManager.GetString("UnlockAppTitle", resourceCulture); } }
        internal static string UnlockFailedCaption { get { return ResourceManager.GetString("UnlockFailedCaption", resourceCulture); } }
        internal static string UnlockFailedMessage { get { return ResourceManager.GetString("UnlockFailedMessage", resourceCulture); } }
        internal static string UnlockSuccessCaption { get { return ResourceManager.GetString("UnlockSuccessCaption", resourceCulture); } }
        internal static string UnlockSuccessMessage { get { return ResourceManager.GetString("UnlockSuccessMessage", resourceCulture); } }
        internal static string UpdateMenuItem { get { return ResourceManager.GetString("UpdateMenuItem", resourceCulture); } }
        internal static string YesTxt { get { return ResourceManager.GetString("YesTxt", resourceCulture); } }
    }
}
