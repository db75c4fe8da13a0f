// Stand-in for Mono.Android's Android.OS, Android.Provider, Android.Telephony, Android.Util, Android.Views and
// the Android.Manifest / Android.Resource constants: device values stable per storage folder, public folders
// under the storage folder, the phone's clock, wake locks and vibrator on the console, log to the console.
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int StatSysWarning = 17301543;
            public const int StatNotifyError = 17301624;
            public const int IcDialogInfo = 17301659;
        }

        /// <summary>The phone's drawables above and the app's only one, its launcher icon.</summary>
        internal static bool Exists(int id) => id == new Content.PM.ApplicationInfo().Icon || typeof(Drawable).GetFields().Any(f => (int)f.GetValue(null) == id);
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, O = 26 }

    public static class Build
    {
        public static string Manufacturer => "Stand-in";
        public static string Model => "Phone";
        public static string Serial => Id("serial")[..12];

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)34;
        }

        internal static string Id(string kind) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(kind + Path.GetFullPath(Application.StorageFolder))));
    }

    public static class Environment
    {
        public const string DirectoryDocuments = "Documents", DirectoryDcim = "DCIM";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new(Directory.CreateDirectory(Path.Combine(Application.StorageFolder, type)).FullName);
    }

    /// <summary>The phone's clock: runs with this machine's, ahead by the time the host lets pass at once (Pass);
    /// alarms and the host's timers wait on it.</summary>
    public static class SystemClock
    {
        sealed class Entry(long due, Action fire) : IDisposable
        {
            public readonly long Due = due;
            public readonly Action Fire = fire;
            public void Dispose() { lock (timers) timers.Remove(this); }
        }

        static readonly List<Entry> timers = new();
        static readonly Timer wake = new(_ => FireDue());
        static long ahead;

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + Interlocked.Read(ref ahead);

        /// <summary>Runs fire once the clock reaches due (milliseconds since 1970); disposing the result cancels it.</summary>
        public static IDisposable At(long due, Action fire)
        {
            var entry = new Entry(due, fire);
            lock (timers) timers.Add(entry);
            Arm();
            return entry;
        }

        /// <summary>Lets span pass at once: the clock jumps to each timer due within it in turn, fires it and lets the host settle.</summary>
        public static void Pass(TimeSpan span, Action settle)
        {
            var end = Now + (long)span.TotalMilliseconds;
            for (long next; (next = Next()) <= end; settle())
            {
                Interlocked.Add(ref ahead, Math.Max(0, next - Now));
                FireDue();
            }
            Interlocked.Add(ref ahead, Math.Max(0, end - Now));
        }

        static long Next() { lock (timers) return timers.Count == 0 ? long.MaxValue : timers.Min(e => e.Due); }

        static void FireDue()
        {
            List<Entry> due;
            lock (timers)
            {
                due = timers.Where(e => e.Due <= Now).OrderBy(e => e.Due).ToList();
                timers.RemoveAll(due.Contains);
            }
            foreach (var e in due) e.Fire();
            Arm();
        }

        static void Arm()
        {
            lock (timers)
            {
                var next = Next();
                wake.Change(next == long.MaxValue ? Timeout.Infinite : Math.Clamp(next - Now, 0, uint.MaxValue - 1L), Timeout.Infinite);
            }
        }
    }

    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new(tag);

        public class WakeLock(string tag)
        {
            DateTime heldUntil;

            public bool IsHeld => DateTime.UtcNow < heldUntil;

            public void Acquire(long timeout)
            {
                heldUntil = DateTime.UtcNow.AddMilliseconds(timeout);
                Console.WriteLine($"[Android power] wake lock '{tag}' held for {timeout} ms");
            }

            public void Release()
            {
                heldUntil = default;
                Console.WriteLine($"[Android power] wake lock '{tag}' released");
            }
        }
    }

    public class Vibrator
    {
        public void Vibrate(long milliseconds) => Console.WriteLine($"[Android vibrator] vibrates {milliseconds} ms");
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name) =>
                name == AndroidId ? OS.Build.Id(name)[..16].ToLowerInvariant() : null;
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager
    {
        public string DeviceId => (Convert.ToUInt64(OS.Build.Id("imei")[..15], 16) % 1_000_000_000_000_000).ToString("D15");
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Info(string tag, string msg) => Console.WriteLine($"[Android log] I/{tag}: {msg}");
        public static void Error(string tag, string msg) => Console.WriteLine($"[Android log] E/{tag}: {msg}");
    }
}

namespace Android.Views
{
    // The app names this namespace but uses none of its types.
    static class Unused { }
}
