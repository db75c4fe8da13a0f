using Microsoft.Maui.Controls.Compatibility.Hosting;

namespace BraleTec
{
    public static class MauiProgram
    {
        /// <summary>
        /// Called by the platform at start: sets the platform services the app reads from App, then builds the MAUI app.
        /// </summary>
        public static MauiApp CreateMauiApp()
        {
            var context = Android.App.Application.Context;
            App.UserSettings = new Droid.UserSettingsController(context);
            App.Notifier = new Droid.NotificatorController(context);
            App.DeviceSystem = new Droid.DeviceSystem(context);
            App.ImageResizer = new ImageResizer();
            App.ConnectivityChecker = new ConnectivityChecker();
            App.GPSLocator = new GPSLocator();
            App.GPSServiceLocator = new GpsServiceLocator();
            App.Encryptor = new Encryptor();
            RestService.Actions.Init(new Services.ConnectivityService());

            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();
            builder.UseMauiCompatibility();
            return builder.Build();
        }
    }
}
