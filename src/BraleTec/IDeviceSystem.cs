/*
 * Gathers the device-specific operations the shared code needs: device identity, alarms in
 * blocking and Task-returning forms, WakeStart/WakeStop, permission checks, DNS lookup, saving and
 * deleting files, time zone and database path.
 */
using System.IO;
using System.Threading.Tasks;

namespace BraleTec
{
    public interface IDeviceSystem
    {
        string GetDeviceID();
        string GetDeviceName();
        void  StartAlarm(int minutes, string message);
        Task StartAlarmAsync(int minutes, string message);
        void StopAlarm();
        void WakeStart();
        void WakeStop();
        bool CheckCameraPermission();
        bool CheckStoragePermission();
        bool CheckWriteExternalStoragePermission();

        string DnsResolve(string hostName);
        Task<string> SaveStreamToFile(Stream stream);
        bool DeleteFile(string Filename);
        string GetTimeZoneID();
        string GetDBPath();
    }
}
