using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CommunityToolkit.Maui.Storage;
using Application = Android.App.Application;
using Environment = System.Environment;
using Permission = Android.Content.PM.Permission;

namespace BraleTec.Droid;

/// <summary>
/// Provides device identity, reminder notifications, a partial wake lock, permission checks and
/// photo file handling on Android.
/// </summary>
class DeviceSystem : IDeviceSystem
{
    Context context;
    PowerManager powermanager;
    PowerManager.WakeLock wakelock;
    string _alarmText = "";

    public DeviceSystem(Context _context)
    {
        context = _context;
        powermanager = (PowerManager)context.GetSystemService(Context.PowerService);
        // A partial wake lock keeps the CPU running while the screen may turn off.
        wakelock = powermanager.NewWakeLock(WakeLockFlags.Partial, "BraleTec");
    }

    /// <summary>
    /// This function tries to retrieve a unique device identifier. For most devices, this is the serial
    /// number. If it is not defined (Build.Serial is a constant string), then IMEI is being used. If
    /// there is no IMEI (on tablets), Android ID is being used. Backup plan if all this fails is to use a
    /// static string as identifier.
    /// </summary>
    /// <returns>
    /// A unique Device ID (upper case).
    /// </returns>
    public string GetDeviceID()
    {
        var deviceSerial = GetDeviceSerialNumber();
        BraleTec.App.UserSettings.WriteProtocol("GetDeviceID: SerialNumber=" + deviceSerial);

        // These serial values are treated as unusable, so the code falls back to the IMEI and then
        // to the Android ID.
        if (deviceSerial.ToUpper() == "UNKNOWN" || deviceSerial == "0123456789ABCDEF"
            || string.IsNullOrEmpty(deviceSerial))
        {
            var myId = GetDeviceIMEI();
            BraleTec.App.UserSettings.WriteProtocol("GetDeviceID: SerialNumber cannot be used. Trying use IMEI instead. IMEI=" + myId);

            deviceSerial = myId;

            if (string.IsNullOrEmpty(myId))
            {
                var androidId = GetDeviceAndroidID();

                BraleTec.App.UserSettings.WriteProtocol("GetDeviceID: IMEI cannot be used, because is empty (probably running on tablet). Trying use AndroidID instead. AndroidID=" + androidId);

                deviceSerial = androidId;

                if (string.IsNullOrEmpty(androidId))
                {
                    // When no source gives an id, every such device reports the same "UNKNOWN" id.
                    deviceSerial = "unknown";
                    BraleTec.App.UserSettings.WriteProtocol("GetDeviceID: Error: Cannot retrieve any unique number.");
                }
            }
        }

        BraleTec.App.UserSettings.WriteProtocol("GetDeviceID: Used DeviceID=" + deviceSerial);
        return deviceSerial.ToUpper();
    }

    public string GetDeviceName()
    {
        try
        {
            return Build.Manufacturer + " " + Build.Model;
        }
        catch
        {
            return "Unknown";
        }
    }

    private static string GetDeviceSerialNumber()
    {
        try
        {
            // Any exception while reading the value is turned into an empty string, which sends
            // GetDeviceID to the next source.
            return Build.Serial.ToUpper();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the device Imei.
    /// </summary>
    /// <returns>Imei.</returns>
    private string GetDeviceIMEI()
    {
        try
        {
            // A missing service or a null DeviceId throws and yields an empty string, for example
            // on devices without telephony.
            return ((TelephonyManager)context.GetSystemService(Context.TelephonyService)).DeviceId.ToUpper();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Get the device ID.
    /// </summary>
    /// <returns>Device ID.</returns>
    private string GetDeviceAndroidID()
    {
        try
        {
            return Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId).ToUpper();
        }
        catch
        {
            return string.Empty;
        }
    }

    public void StartAlarm(int minutes, string message)
    {
        // if audio alarm is disabled, do nothing
        if (minutes <= 0) return;

        // schedule notification (for a graphical reminder)
        DroidNotificationService.ScheduleNotification("braletec_alarm_001", message + "\r\n" + MissionObject.Instance.GenAdress, minutes);
    }

    public Task StartAlarmAsync(int minutes, string message)
    {
        StartAlarm(minutes, message);
        return Task.CompletedTask;
    }
       
    public void StopAlarm()
    {
        DroidNotificationService.CancelNotification("braletec_alarm_001");
    }

    public void WakeStart()
    {
        BraleTec.App.UserSettings.WriteProtocol("Android: WakeStart - Acquire");
        // The timeout releases the lock by itself after 10,800,000 ms, which is 3 hours, even if
        // WakeStop is never called.
        wakelock.Acquire(10800000); // max 3h
    }

    public void WakeStop()
    {
        // Release is only called while the lock is held.
        if (wakelock.IsHeld)
        {
            BraleTec.App.UserSettings.WriteProtocol("Android: WakeStop - Release");
            wakelock.Release();
        }
    }

    /// <summary>
    /// Check permission toward to camera and ask for access if not granted already.
    /// </summary>
    /// <returns>True if granted, false otherwise.</returns>
    public bool CheckCameraPermission()
    {
        // android/manifest/uses-permission android:name="android.permission.CAMERA"
        return CheckAndAskForPermission(Android.Manifest.Permission.Camera);
    }

    /// <summary>
    /// Check permission toward storage and ask for access if not granted already.
    /// </summary>
    /// <returns>True if granted, false otherwise.</returns>
    public bool CheckStoragePermission()
    {
        // android/manifest/uses-permission android:name="android.permission.READ_EXTERNAL_STORAGE"
        return CheckAndAskForPermission(Android.Manifest.Permission.ReadExternalStorage);
    }

    public bool CheckWriteExternalStoragePermission()
    {
        // android/manifest/uses-permission android:name="android.permission.WRITE_EXTERNAL_STORAGE"
        return CheckAndAskForPermission(Android.Manifest.Permission.WriteExternalStorage);
    }

    /// <summary>
    /// Check permission toward _permission and ask for access if not granted already.
    /// </summary>
    /// <returns>True if granted, false otherwise.</returns>
    private bool CheckAndAskForPermission(string _permission)
    {
        var granted = false;

        // permission only needed for Marshmallow and higher on
        if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(context, _permission) != Permission.Granted)
                {
                    // RequestPermissions does not wait for the user to answer, so the check right
                    // after it normally still reports not granted on the first request.
                    ActivityCompat.RequestPermissions(Application.CurrentActivity, new[] { _permission }, 0);
                    if (ContextCompat.CheckSelfPermission(context, _permission) == Permission.Granted)
                    {
                        granted = true;
                    }
                }
                else
                {
                    granted = true;
                }
            }
            catch (Exception ex)
            {
                BraleTec.App.UserSettings.WriteProtocol("Android: CheckPermission Ex: " + ex.Message + " StackTrace: " + ex.StackTrace);
            }
        }
        else
        {
            return true;
        }

        return granted;
    }

    public string DnsResolve(string hostName)
    {
        try
        {
            IPAddress[] addresslist = Dns.GetHostEntry(hostName).AddressList;
            return addresslist.Length > 0 ? addresslist[0].ToString() : "unknown";
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    public async Task<string> SaveStreamToFile(System.IO.Stream stream)
    {
        // The file name has one-second resolution, for example pic_20240101_093005.jpeg. Two saves
        // within the same second get the same name.
        var filename = DateTime.Now.ToString("pic_yyyyMMdd_HHmmss") + ".jpeg";

        var result = await FileSaver.Default.SaveAsync(filename, stream, new Progress<double>(e => { }), CancellationToken.None);
        // A failed or cancelled save returns an empty string, not a path.
        return result.IsSuccessful ? result.FilePath : string.Empty;
    }

    public bool DeleteFile(string Filename)
    {
        var ret = false;
        var path = System.IO.Path.GetDirectoryName(Filename);
        try
        {
            // Every .jpg in the Pictures folder next to the given file is deleted, not only the
            // named file.
            var files = System.IO.Directory.GetFiles(path + "/Pictures/", "*.jpg");

            if (files.Length > 0)
                for (var i = 0; i < files.Length; i++)
                    System.IO.File.Delete(files[i]);
            ret = true;
        }
        catch (Exception e)
        {
            ret = false;
        }
        finally
        {
            // The camera copy is deleted in any case; the result is true only when both
            // deletions succeeded.
            ret = DeleteCamFile(Filename.Replace(path, "")) && ret;
        }

        return ret;
    }

    public static bool DeleteCamFile(string Filename)
    {
        try
        {
            var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim)
                .AbsolutePath;
            path += "/Camera";

            // The app file name is mapped to the camera naming scheme. Cutting 7 characters drops
            // the seconds and extension, so for example "pic_20240101_093005.jpeg" turns into
            // "IMG_20240101_0930*.jpg".
            Filename = Filename.Replace("pic", "IMG");
            Filename = Filename.Replace("/", "");
            Filename = Filename.Substring(0, Filename.Length - 7) + "*.jpg";
            var files = System.IO.Directory.GetFiles(path, Filename);
            if (files.Length > 0)
                for (var i = 0; i < files.Length; i++)
                    System.IO.File.Delete(files[i]);
            else
            {
                // If nothing matched, the search is repeated with the minute before, in case the
                // camera's timestamp fell into the previous minute. For 0930 the code tries 0929,
                // and for 1000 it tries 0959.
                var FilenameBefore = Filename.Replace("*.jpg", "");
                var time = FilenameBefore.Substring(FilenameBefore.Length - 4, 4);
                var timeHH = short.Parse(time.Substring(0, 2));
                var timeMM = short.Parse(time.Substring(2, 2));
                if (timeMM.Equals(0))
                {
                    // At hour 00 with minute 00 the minute before is 23:59 of the day before.
                    timeHH--;
                    timeMM = 59;
                    if (timeHH < 0)
                    {
                        timeHH = 23;
                        var day = FilenameBefore.Substring(FilenameBefore.Length - 13, 8);
                        Filename = Filename.Replace(day, DateTime.ParseExact(day, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).AddDays(-1).ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    timeMM--;
                }

                // Cutting 9 characters removes the four HHMM digits together with "*.jpg" before
                // the earlier minute is added back.
                Filename = Filename.Substring(0, Filename.Length - 9);
                Filename = Filename + timeHH.ToString("00") + timeMM.ToString("00") + "*.jpg";
                files = System.IO.Directory.GetFiles(path, Filename);
                if (files.Length > 0)
                    for (var i = 0; i < files.Length; i++)
                        System.IO.File.Delete(files[i]);
            }

            // delete the file from own app directory
            path = path.Replace("DCIM/Camera", "Android/data/com.ralvatia_ag_informatik.braletec/files/Pictures");
            // Every .jpg in the app's own Pictures folder is deleted as well.
            files = System.IO.Directory.GetFiles(path, "*.jpg");

            if (files.Length > 0)
                for (var i = 0; i < files.Length; i++)
                    System.IO.File.Delete(files[i]);

            return true;
        }
        catch (Exception ex)
        {
            // Any exception, including a wrong file name format or a failed parse, makes the
            // method return false.
            return false;
        }
    }

    public string GetTimeZoneID()
    {
        return TimeZoneInfo.Local.Id;
    }

    public string GetDBPath()
    {
        return System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
            "BraleTec.db");
    }
}
