// Stands in for the phone's own services behind MAUI Essentials: file system, network, position, camera and
// gallery, share, clipboard, launcher, app info and permissions. Installed through Essentials' internal hooks.
using System.Reflection;
using HarmonyLib;

namespace StandInPhone;

sealed class Essentials : IFileSystem, IConnectivity, IGeolocation, IMediaPicker, IShare, IClipboard, ILauncher, IAppInfo
{
    public Action<string> Print;
    public string Folder;
    public string PictureFile;
    public Location Position;
    public NetworkAccess Network = NetworkAccess.Internet;
    public static readonly HashSet<string> Denied = new(StringComparer.OrdinalIgnoreCase);
    string _clipboard;

    public void Install(UiThread ui)
    {
        Hook(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => ui.IsUiThread), (Action<Action>)ui.Post);
        Hook(typeof(FileSystem), "SetCurrent", this);
        Hook(typeof(Connectivity), "SetCurrent", this);
        Hook(typeof(Geolocation), "SetDefault", this);
        Hook(typeof(MediaPicker), "SetDefault", this);
        Hook(typeof(Share), "SetDefault", this);
        Hook(typeof(Clipboard), "SetDefault", this);
        Hook(typeof(Launcher), "SetDefault", this);
        Hook(typeof(AppInfo), "SetCurrent", this);
        // Permissions has no hook: its platform base class is patched instead.
        var harmony = new Harmony("phone.permissions");
        var type = typeof(Permissions.BasePlatformPermission);
        foreach (var name in new[] { "CheckStatusAsync", "RequestAsync" })
            harmony.Patch(type.GetMethod(name), prefix: new HarmonyMethod(typeof(Essentials).GetMethod(nameof(PermissionStatusPrefix), BindingFlags.NonPublic | BindingFlags.Static)));
        // Nor has reading a picked or captured file: it reads the file at its path.
        harmony.Patch(typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.NonPublic | BindingFlags.Instance),
            prefix: new HarmonyMethod(typeof(Essentials).GetMethod(nameof(OpenReadPrefix), BindingFlags.NonPublic | BindingFlags.Static)));
        // Nor has the network itself: while it is off, each request of the app fails as it does on a phone without one.
        harmony.Patch(typeof(SocketsHttpHandler).GetMethod("SendAsync", BindingFlags.NonPublic | BindingFlags.Instance),
            prefix: new HarmonyMethod(typeof(Essentials).GetMethod(nameof(SendPrefix), BindingFlags.NonPublic | BindingFlags.Static)));
    }

    static void Hook(Type type, string method, params object[] args) =>
        type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)!.Invoke(null, args);

    static bool PermissionStatusPrefix(object __instance, ref Task<PermissionStatus> __result)
    {
        // No dialog is shown: both checking and requesting give Denied for permission classes
        // named by the deny command, otherwise Granted.
        __result = Task.FromResult(Denied.Contains(__instance.GetType().Name) ? PermissionStatus.Denied : PermissionStatus.Granted);
        return false;
    }

    static bool OpenReadPrefix(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }

    static bool SendPrefix(ref Task<HttpResponseMessage> __result)
    {
        if (!Offline) return true;
        __result = Task.FromException<HttpResponseMessage>(new HttpRequestException(HttpRequestError.ConnectionError, "Network is unreachable",
            new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.NetworkUnreachable)));
        return false;
    }

    /// <summary>Whether the network is off. All phones of a process share the patched handler, so a stopped phone turns it on.</summary>
    public static bool Offline;

    public void SetNetwork(bool on)
    {
        Offline = !on;
        Network = on ? NetworkAccess.Internet : NetworkAccess.None;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(Network, ConnectionProfiles));
    }

    // File system: the storage folder.
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Folder, "cache")).FullName;
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Folder, "files")).FullName;
    /// <summary>
    /// Package files are never found, where MAUI on Android reads them from the app's assets.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);

    // Network.
    public NetworkAccess NetworkAccess => Network;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => Network == NetworkAccess.Internet ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    // Position: set by command; none means location services are off.
    Location Fix() => Position == null ? throw new FeatureNotEnabledException("Location services are not enabled on the device.")
        : new Location(Position) { Timestamp = DateTimeOffset.UtcNow };
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Position == null ? null : Fix());
    /// <summary>
    /// The request and token are ignored: the set position comes back at once, stamped with the
    /// current time.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Fix());
    public bool IsListeningForeground { get; private set; }
    public bool IsEnabled => Position != null;
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) { Fix(); IsListeningForeground = true; return Task.FromResult(true); }
    public void StopListeningForeground() => IsListeningForeground = false;
    /// <summary>
    /// Handlers are dropped, so no updates arrive while listening, where MAUI raises
    /// LocationChanged as the position changes.
    /// </summary>
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

    // Camera and gallery: the picture file given by the `camera` command; none means the user cancelled.
    public bool IsCaptureSupported => true;
    /// <summary>
    /// Photos and videos, picked or captured, all return the file of the last camera command
    /// without asking the user, and the options are ignored.
    /// </summary>
    Task<FileResult> Picture() => Task.FromResult(PictureFile == null ? null : new FileResult(PictureFile));
    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Picture();
    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Picture();
    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Picture();
    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Picture();
    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => [await Picture()];
    public async Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => [await Picture()];

    // Share, clipboard, launcher, settings: print what they receive.
    public Task RequestAsync(ShareTextRequest request) { Print($"share text: {request.Title} {request.Text} {request.Uri}"); return Task.CompletedTask; }
    public Task RequestAsync(ShareFileRequest request) { Print($"share file: {request.Title} {request.File?.FullPath}"); return Task.CompletedTask; }
    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        Print($"share files: {request.Title} {string.Join(", ", request.Files.Select(f => f.FullPath))}");
        return Task.CompletedTask;
    }
    public bool HasText => _clipboard != null;
    public Task SetTextAsync(string text) { _clipboard = text; Print($"clipboard: {text}"); ClipboardContentChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
    public Task<string> GetTextAsync() => Task.FromResult(_clipboard);
    public event EventHandler<EventArgs> ClipboardContentChanged;
    /// <summary>
    /// Every URI counts as openable, where MAUI asks the system for an app that handles it.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { Print($"open: {uri}"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { Print($"open file: {request.File?.FullPath}"); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    public string PackageName => "com.ralvatia_ag_informatik.braletec";
    public string Name => "BraleTec";
    public string VersionString => Version.ToString(3);
    public Version Version => typeof(BraleTec.App).Assembly.GetName().Version;
    public string BuildString => Version.Build.ToString();
    public void ShowSettingsUI() => Print("settings app opened");
    /// <summary>
    /// Always Dark, where MAUI reports the phone's theme setting.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Dark;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}
