// Stands in for the phone's Android system under MAUI: reports the Android platform through DeviceInfo, starts the
// app's launcher activity and shows the lists the system asks the user to choose from (the ringtone picker) as dialogs.
using System.Reflection;
using Microsoft.Maui.Devices;

namespace StandInPhone;

sealed class AndroidSystem : IDeviceInfo
{
    /// <summary>Installs the device info, the screen for choices and the app's current activity.</summary>
    public static void Start(PhoneServices screen)
    {
        typeof(DeviceInfo).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new AndroidSystem()]);
        Android.App.Application.Choose = screen.Choose;
        var launcher = typeof(BraleTec.App).Assembly.GetTypes().Single(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
        Android.App.Application.CurrentActivity = (Android.App.Activity)Activator.CreateInstance(launcher);
    }

    public string Model => Android.OS.Build.Model;
    public string Manufacturer => Android.OS.Build.Manufacturer;
    public string Name => Android.OS.Build.Model;
    public string VersionString => Version.ToString(1);
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}
