/*
 * Static slots for the platform services that the rest of the app reads through App, plus
 * shortcuts for logging to the user settings' protocol and for looking up text.
 */
using BraleTec.Resources;

namespace BraleTec
{
    /// <summary>
    /// The platform services the app reads everywhere; the host sets them at start.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Each is null until MauiProgram.CreateMauiApp assigns it, which happens before the MAUI
        /// app is built.
        /// </summary>
        public static IUserSettings UserSettings { get; set; }
        public static INotificator Notifier { get; set; }
        public static IDeviceSystem DeviceSystem { get; set; }
        public static IImageResizer ImageResizer { get; set; }
        public static IConnectivityChecker ConnectivityChecker { get; set; }
        public static IGPSLocator GPSLocator { get; set; }
        public static IGpsServiceLocator GPSServiceLocator { get; set; }
        public static IEncryptor Encryptor { get; set; }

        public static void Log(string text) => UserSettings.WriteProtocol(text);

        /// <summary>
        /// Uses AppResource.Culture, which App's constructor sets, rather than the thread's
        /// culture.
        /// </summary>
        public static string GetString(string key) => AppResource.ResourceManager.GetString(key, AppResource.Culture);
    }
}
