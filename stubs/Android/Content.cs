// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res and Android.Preferences:
// the context over the storage folder, intents, shared preferences kept in a file, package info from the app
// assembly's version.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Android.App;
using Android.Content;

namespace Android.Content
{
    public class Context
    {
        public const string PowerService = "power", TelephonyService = "phone", AlarmService = "alarm", VibratorService = "vibrator";

        public object GetSystemService(string name) => name switch
        {
            PowerService => new OS.PowerManager(),
            TelephonyService => new Telephony.TelephonyManager(),
            AlarmService => new AlarmManager(),
            VibratorService => new OS.Vibrator(),
            _ => null
        };

        public ContentResolver ContentResolver { get; } = new();
        public PM.PackageManager PackageManager { get; } = new();
        public PM.ApplicationInfo ApplicationInfo { get; } = new();
        public Res.AssetManager Assets { get; } = new();

        /// <summary>
        /// Here the name is the app assembly's name, taken from the first assembly to ask when
        /// AppAssembly is unset, unlike Android, which gives the app's package name.
        /// </summary>
        public string PackageName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => PM.PackageManager.App(Assembly.GetCallingAssembly()).GetName().Name;
        }

        /// <summary>
        /// Only prints the intent in this stub; Android starts the matching activity.
        /// </summary>
        public void StartActivity(Intent intent) => Console.WriteLine($"[Android screen] opens {intent}");
    }

    public class ContentResolver { }

    public class DialogClickEventArgs : EventArgs { }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        readonly Dictionary<string, object> extras = new();

        public Intent(Context packageContext, Type type) => Component = type;
        public Intent(string action) => Action = action;
        internal Intent() { }

        public string Action { get; }
        internal Type Component { get; }
        internal Net.Uri Data { get; private set; }

        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent PutExtra(string name, object value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;
        public object GetParcelableExtra(string name) => extras.GetValueOrDefault(name);

        public override string ToString() =>
            string.Join(" ", new[] { Action ?? Component?.Name, Data?.ToString(), string.Join(", ", extras.Select(e => $"{e.Key}={e.Value}")) }.Where(s => !string.IsNullOrEmpty(s)));
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Clear();
        void Apply();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo
    {
        public string VersionName { get; init; }
        public int VersionCode { get; init; }
    }

    public class ApplicationInfo
    {
        /// <summary>The app's launcher icon, its only resource here.</summary>
        public int Icon => 0x7f0d0000;
    }

    public class PackageManager
    {
        internal static Assembly App(Assembly caller) => Application.AppAssembly ??= caller;

        /// <summary>No store installed the app here.</summary>
        public string GetInstallerPackageName(string packageName) => null;

        /// <summary>
        /// Ignores the package name and flags and builds both values from the app assembly's
        /// version, unlike Android's manifest values: 2.3.5 gives "2.3.5" and 20305, and a missing
        /// build number counts as 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var v = App(Assembly.GetCallingAssembly()).GetName().Version;
            return new() { VersionName = $"{v.Major}.{v.Minor}.{Math.Max(v.Build, 0)}", VersionCode = v.Major * 10000 + v.Minor * 100 + Math.Max(v.Build, 0) };
        }
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor
    {
        public Java.IO.FileDescriptor FileDescriptor { get; init; }
        public long StartOffset => 0;
        public long Length => -1;
        public void Close() { }
    }

    /// <summary>The app package's assets; there is no package here, so a descriptor names the asset.</summary>
    public class AssetManager
    {
        /// <summary>
        /// Never checks that the asset exists, unlike Android, which throws for a missing one.
        /// </summary>
        public AssetFileDescriptor OpenFd(string fileName) => new() { FileDescriptor = new(fileName) };
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        static readonly Dictionary<string, SharedPreferences> open = new();

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            var file = Path.Combine(Application.StorageFolder, "shared_prefs", "default.json");
            lock (open) return open.TryGetValue(file, out var p) ? p : open[file] = new(file);
        }
    }

    sealed class SharedPreferences : ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, string> values;

        internal SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
        }

        public string GetString(string key, string defValue) { lock (values) return values.GetValueOrDefault(key, defValue); }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor(SharedPreferences prefs) : ISharedPreferencesEditor
        {
            readonly Dictionary<string, string> changes = new();
            bool clear;

            public ISharedPreferencesEditor PutString(string key, string value) { lock (prefs.values) changes[key] = value; return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            public void Apply()
            {
                lock (prefs.values)
                {
                    if (clear) prefs.values.Clear();
                    foreach (var (key, value) in changes)
                        if (value == null) prefs.values.Remove(key); else prefs.values[key] = value;
                    changes.Clear();
                    clear = false;
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    // Writes the file before returning, while Android's apply writes to disk in
                    // the background.
                    File.WriteAllText(prefs.file, JsonSerializer.Serialize(prefs.values));
                }
            }
        }
    }
}
