#pragma warning disable CS0067
using System.Text;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;

namespace BraleTec.Tests;

class TestSettings : IUserSettings
{
    public readonly Dictionary<string, string> Values = new();
    public readonly StringBuilder Protocol = new();
    public void Init() { }
    public void SetSettings(string Key, string Value) => Values[Key] = Value;
    /// <summary>
    /// A missing key reads as null through GetValueOrDefault.
    /// </summary>
    public string GetSettings(string Key) => Values.GetValueOrDefault(Key);
    public void ClearSettings() => Values.Clear();
    public string GetVersion() => "1.0.100";
    public string GetVersionBuild() => "100";
    /// <summary>
    /// Each entry becomes one line, so GetProtocol returns the whole protocol as text for
    /// comparison.
    /// </summary>
    public void WriteProtocol(string Entry) => Protocol.AppendLine(Entry);
    public void WriteProtocol(Exception ex) => Protocol.AppendLine(ex.ToString());
    public string GetProtocol() => Protocol.ToString();
    public string GetProtocolFileName() => "Protocol.txt";
    public void ClearProtocol() => Protocol.Clear();
}

class TestNotifier : INotificator
{
    public readonly List<(string Caption, string Message, int Type, bool NewVersion)> Shown = new();
    /// <summary>
    /// Every call is recorded whatever ShowMessage says, and the new-version flag is kept for
    /// asserts.
    /// </summary>
    public void Notify(string MessageCaption, string Message, int MessageType, bool ShowMessage = true, bool NewVersionRequired = false) =>
        Shown.Add((MessageCaption, Message, MessageType, NewVersionRequired));
    public bool Remind() => false;
    public void Vibrate() { }
    public void ShowToastMessage(string text) { }
    public void ShowNotification(string text) { }
    public void CancelNotification() { }
    public void SetRingtone() { }
}

class TestGeolocation : IGeolocation
{
    public Func<Location> Next;
    /// <summary>
    /// Next runs before Task.FromResult, so an exception it throws escapes the call directly rather
    /// than as a faulted task. Next must be set before any lookup.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Next());
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Next());
    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }
}

class TestConnectivity : IConnectivity
{
    /// <summary>
    /// Always reports internet over WiFi.
    /// </summary>
    public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}
