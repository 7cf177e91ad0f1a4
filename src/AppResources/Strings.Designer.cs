namespace Brimeto.Empower.Hub.AppResources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brimeto.Empower.Hub.AppResources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string AboutScreenManufacturerPrompt {
            get {
                return ResourceManager.GetString("AboutScreenManufacturerPrompt", resourceCulture);
            }
        }
        public static string AboutScreenVersionNumberPrompt {
            get {
                return ResourceManager.GetString("AboutScreenVersionNumberPrompt", resourceCulture);
            }
        }
        public static string AllowUpdatesPrompt {
            get {
                return ResourceManager.GetString("AllowUpdatesPrompt", resourceCulture);
            }
        }
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        public static string AppName {
            get {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }
        public static string ClearAllNotificationsButtonText {
            get {
                return ResourceManager.GetString("ClearAllNotificationsButtonText", resourceCulture);
            }
        }
        public static string ContentProviderFilter {
            get {
                return ResourceManager.GetString("ContentProviderFilter", resourceCulture);
            }
        }
        public static string ContentProviderFirmwarePrompt {
            get {
                return ResourceManager.GetString("ContentProviderFirmwarePrompt", resourceCulture);
            }
        }
        public static string ContentProviderManufacturer {
            get {
                return ResourceManager.GetString("ContentProviderManufacturer", resourceCulture);
            }
        }
        public static string ContentProviderProductName {
            get {
                return ResourceManager.GetString("ContentProviderProductName", resourceCulture);
            }
        }
        public static string ContentProviderSerialNumber {
            get {
                return ResourceManager.GetString("ContentProviderSerialNumber", resourceCulture);
            }
        }
        public static string DefaultAssociatedAppDialogTitle {
            get {
                return ResourceManager.GetString("DefaultAssociatedAppDialogTitle", resourceCulture);
            }
        }
        public static string DefaultAssociationAppDialogText {
            get {
                return ResourceManager.GetString("DefaultAssociationAppDialogText", resourceCulture);
            }
        }
        public static string DialogNoButtonText {
            get {
                return ResourceManager.GetString("DialogNoButtonText", resourceCulture);
            }
        }
        public static string DialogOkButtonText {
            get {
                return ResourceManager.GetString("DialogOkButtonText", resourceCulture);
            }
        }
        public static string DialogYesButtonText {
            get {
                return ResourceManager.GetString("DialogYesButtonText", resourceCulture);
            }
        }
        public static System.Drawing.Icon emp_icon_2color_blue_transparent {
            get {
                object obj = ResourceManager.GetObject("emp_icon_2color_blue_transparent", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon emp_icon_white_notification_transparent_3 {
            get {
                object obj = ResourceManager.GetObject("emp_icon_white_notification_transparent_3", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon emp_icon_white_transparent {
            get {
                object obj = ResourceManager.GetObject("emp_icon_white_transparent", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static string FileBrowserButtonText {
            get {
                return ResourceManager.GetString("FileBrowserButtonText", resourceCulture);
            }
        }
        public static string FirmwareButtonCheckForUpdate {
            get {
                return ResourceManager.GetString("FirmwareButtonCheckForUpdate", resourceCulture);
            }
        }
        public static string FirmwareButtonUpdateNow {
            get {
                return ResourceManager.GetString("FirmwareButtonUpdateNow", resourceCulture);
            }
        }
        public static string FirmwareChecking {
            get {
                return ResourceManager.GetString("FirmwareChecking", resourceCulture);
            }
        }
        public static string FirmwareUpdateCancelledNotificationText {
            get {
                return ResourceManager.GetString("FirmwareUpdateCancelledNotificationText", resourceCulture);
            }
        }
        public static string FirmwareUpdateCheckFailedNotificationText {
            get {
                return ResourceManager.GetString("FirmwareUpdateCheckFailedNotificationText", resourceCulture);
            }
        }
        public static string FirmwareUpdateCheckSuccessNoUpdatesNotificationText {
            get {
                return ResourceManager.GetString("FirmwareUpdateCheckSuccessNoUpdatesNotificationText", resourceCulture);
            }
        }
        public static string FirmwareUpdateCheckSuccessUpdateAvailableNotificationText {
            get {
                return ResourceManager.GetString("FirmwareUpdateCheckSuccessUpdateAvailableNotificationText", resourceCulture);
            }
        }
        public static string FirmwareUpdateModuleErrorNotificationText {
            get {
                return ResourceManager.GetString("FirmwareUpdateModuleErrorNotificationText", resourceCulture);
            }
        }
        public static string FirmwareUpdateNetworkErrorNotificationText {
            get {
                return ResourceManager.GetString("FirmwareUpdateNetworkErrorNotificationText", resourceCulture);
            }
        }
        public static string FirmwareUpdateSuccessNotificationText {
            get {
                return ResourceManager.GetString("FirmwareUpdateSuccessNotificationText", resourceCulture);
            }
        }
        public static string FirmwareUpdatingCanCancelOnAppExitText {
            get {
                return ResourceManager.GetString("FirmwareUpdatingCanCancelOnAppExitText", resourceCulture);
            }
        }
        public static string FirmwareUpdatingDialogText {
            get {
                return ResourceManager.GetString("FirmwareUpdatingDialogText", resourceCulture);
            }
        }
        public static string FirmwareUpdatingDialogTitle {
            get {
                return ResourceManager.GetString("FirmwareUpdatingDialogTitle", resourceCulture);
            }
        }
        public static string FirmwareUpdatingNoCancelOnAppExitText {
            get {
                return ResourceManager.GetString("FirmwareUpdatingNoCancelOnAppExitText", resourceCulture);
            }
        }
        public static string HardwareDetectedInstruction {
            get {
                return ResourceManager.GetString("HardwareDetectedInstruction", resourceCulture);
            }
        }
        public static string HardwareDetectedPrompt {
            get {
                return ResourceManager.GetString("HardwareDetectedPrompt", resourceCulture);
            }
        }
        public static string MenuAboutPrompt {
            get {
                return ResourceManager.GetString("MenuAboutPrompt", resourceCulture);
            }
        }
        public static string MenuClosePrompt {
            get {
                return ResourceManager.GetString("MenuClosePrompt", resourceCulture);
            }
        }
        public static string MenuExit {
            get {
                return ResourceManager.GetString("MenuExit", resourceCulture);
            }
        }
        public static string MiniHubCloseButtonText {
            get {
                return ResourceManager.GetString("MiniHubCloseButtonText", resourceCulture);
            }
        }
        public static string MissingApplicationDialogText {
            get {
                return ResourceManager.GetString("MissingApplicationDialogText", resourceCulture);
            }
        }
        public static string MissingApplicationDialogTitle {
            get {
                return ResourceManager.GetString("MissingApplicationDialogTitle", resourceCulture);
            }
        }
        public static string ModuleManagerErrorText {
            get {
                return ResourceManager.GetString("ModuleManagerErrorText", resourceCulture);
            }
        }
        public static string ModuleStateSystemDisabled {
            get {
                return ResourceManager.GetString("ModuleStateSystemDisabled", resourceCulture);
            }
        }
        public static string MoreInformationLink {
            get {
                return ResourceManager.GetString("MoreInformationLink", resourceCulture);
            }
        }
        public static string MoreInformationPrompt {
            get {
                return ResourceManager.GetString("MoreInformationPrompt", resourceCulture);
            }
        }
        public static string MultipleAppUpdatingVerb {
            get {
                return ResourceManager.GetString("MultipleAppUpdatingVerb", resourceCulture);
            }
        }
        public static string NoHardwareDetectedPrompt {
            get {
                return ResourceManager.GetString("NoHardwareDetectedPrompt", resourceCulture);
            }
        }
        public static string NotificationClearAllButtonText {
            get {
                return ResourceManager.GetString("NotificationClearAllButtonText", resourceCulture);
            }
        }
        public static string NotificationTitleError {
            get {
                return ResourceManager.GetString("NotificationTitleError", resourceCulture);
            }
        }
        public static string NotificationTitleInfo {
            get {
                return ResourceManager.GetString("NotificationTitleInfo", resourceCulture);
            }
        }
        public static string NotificationTitleWarning {
            get {
                return ResourceManager.GetString("NotificationTitleWarning", resourceCulture);
            }
        }
        public static string RemoveAssociatedAppDialogText {
            get {
                return ResourceManager.GetString("RemoveAssociatedAppDialogText", resourceCulture);
            }
        }
        public static string RemoveAssociatedAppDialogTitle {
            get {
                return ResourceManager.GetString("RemoveAssociatedAppDialogTitle", resourceCulture);
            }
        }
        public static string RevertToDefaulAssociatedAppDialogTitle {
            get {
                return ResourceManager.GetString("RevertToDefaulAssociatedAppDialogTitle", resourceCulture);
            }
        }
        public static string RevertToDefaultAssociatedAppDialogText {
            get {
                return ResourceManager.GetString("RevertToDefaultAssociatedAppDialogText", resourceCulture);
            }
        }
        public static string SingleAppUpdatingVerb {
            get {
                return ResourceManager.GetString("SingleAppUpdatingVerb", resourceCulture);
            }
        }
        public static string SmartHubMinimizeBalloonMessage {
            get {
                return ResourceManager.GetString("SmartHubMinimizeBalloonMessage", resourceCulture);
            }
        }
        public static string SmartHubMinimizeBalloonTitle {
            get {
                return ResourceManager.GetString("SmartHubMinimizeBalloonTitle", resourceCulture);
            }
        }
        public static string UnableToCloseWhileFirmwareUpdating {
            get {
                return ResourceManager.GetString("UnableToCloseWhileFirmwareUpdating", resourceCulture);
            }
        }
        public static string UnknownModuleName {
            get {
                return ResourceManager.GetString("UnknownModuleName", resourceCulture);
            }
        }
    }
}
