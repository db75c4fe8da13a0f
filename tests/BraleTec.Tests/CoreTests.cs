/*
 * Checks the app's core rules with the MAUI platform services replaced. The static constructor
 * installs test implementations for the main thread, geolocation and connectivity once. Each test
 * instance then points App's static settings, notifier, GPS locator and connectivity checker at
 * fresh doubles. Results are read back from the recorded notices and protocol, from the Parameters
 * singleton and, for network calls, from a StandInServer. Because Parameters, MissionObject and
 * SessionObject are singletons, each test sets the values it relies on itself.
 */
extern alias StandIn;
using System.Globalization;
using System.Reflection;
using System.ServiceModel;
using BraleTec.Helpers;
using BraleTec.Resources;
using BraleTec.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using ServiceReference1;
using StandIn::Server;
using Xunit;

namespace BraleTec.Tests;

/// <summary>The core rules; one class, as they share App's statics and Parameters.</summary>
public class CoreTests
{
    readonly TestSettings _settings = new();
    readonly TestNotifier _notifier = new();
    /// <summary>
    /// Static, since Geolocation's default is installed only once in the static constructor; each
    /// test swaps in its own fix through Next.
    /// </summary>
    static readonly TestGeolocation Geo = new();
    readonly Parameters _params = Parameters.Instance;

    static CoreTests()
    {
        // The main thread is always reported as current and dispatched actions run inline, so code
        // that marshals to the UI thread runs synchronously on the test thread.
        Install(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => true), (Action<Action>)(a => a()));
        Install(typeof(Geolocation), "SetDefault", Geo);
        Install(typeof(Connectivity), "SetCurrent", new TestConnectivity());
    }

    /// <summary>
    /// Finds the static method by name, public or not, and invokes it; the arguments must fit that
    /// method's parameters.
    /// </summary>
    static void Install(Type t, string name, params object[] args) =>
        t.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);

    public CoreTests()
    {
        App.UserSettings = _settings;
        App.Notifier = _notifier;
        App.GPSLocator = new GPSLocator();
        App.ConnectivityChecker = new ConnectivityChecker();
    }

    /// <summary>
    /// Subclasses ConnectionController so tests can reach its position lookup and ErrorHandler;
    /// both base arguments are null.
    /// </summary>
    class Page : ConnectionController
    {
        public Page() : base(null, null) { }
        public Task<GPSResult> Position() => GetCurrentPosition(0);
        public static void Fail(Exception ex) => ErrorHandler.SendError(ex);
    }

    [Fact]
    public void ErrorCodesRouteToNotificationGoTimeOrProtocol()
    {
        var page = new Page();
        // Per the asserts below, 99 becomes a new-version notice and 24 sets the mission's GoTime
        // without a notice. 21 only goes to the protocol, and 1 is both shown and written to the
        // protocol.
        page.ErrorCodeError(99, 2, "Version", "update");
        page.ErrorCodeError(24, 3, "Go", "17:30");
        page.ErrorCodeError(21, 3, "Logged", "quiet");
        page.ErrorCodeError(1, 1, "Refused", "wrong");

        Assert.Equal(new[] { ("Version", "update", 2, true), ("Refused", "wrong", 1, false) }, _notifier.Shown);
        Assert.Equal("17:30", MissionObject.Instance.GoTime);
        Assert.Equal($"Logged: quiet{Environment.NewLine}Refused: wrong{Environment.NewLine}", _settings.GetProtocol());
    }

    [Fact]
    public void UnreachableEndpointGoesOfflineOtherErrorsAreShown()
    {
        new Page();
        _params.Offline = false;
        // An unreachable endpoint as the inner exception switches the app offline without a
        // notice. Any other inner error is shown as the outer and inner messages joined by a
        // newline.
        Page.Fail(new Exception("call", new EndpointNotFoundException("gone")));
        Assert.True(_params.Offline);
        Assert.Empty(_notifier.Shown);

        Page.Fail(new Exception("call", new InvalidOperationException("bad")));
        Assert.Equal("call\nbad", Assert.Single(_notifier.Shown).Message);
    }

    [Fact]
    public void CheckSettingsFillsDefaultsAndNeedsAllLoginValues()
    {
        // With no culture set, the resources fall back to English. Empty settings fail the check
        // but are filled with the defaults asserted below.
        AppResource.Culture = null;
        Assert.False(SettingsController.CheckSettings());
        Assert.Equal(("15", "EN", "EN,DE,IT,PT,FR,CS,SK,HR,SQ,SR,TR,ES"),
            (_settings.Values["GPSRefreshDuration"], _settings.Values["Culture"], _settings.Values["SupportedLanguages"]));
        Assert.Equal("Settings", AppResource.Field_Settings);

        foreach (var key in new[] { "AppCode", "CompanyNr", "Initials", "Password" }) _settings.Values[key] = "x";
        _settings.Values["Culture"] = "DE";
        // With the four login values present the check passes, and the culture already chosen is
        // kept rather than reset to EN.
        Assert.True(SettingsController.CheckSettings());
        Assert.Equal("DE", _settings.Values["Culture"]);
        AppResource.Culture = new CultureInfo("DE");
        Assert.Equal("Einstellungen", App.GetString("Field_Settings"));
        AppResource.Culture = null;
    }

    [Theory]
    [InlineData(5, 0, 0, GPSResult.ResultCode.Success, true)]
    [InlineData(50, 0, 0, GPSResult.ResultCode.AccuracyOutOfTolerance, true)]
    [InlineData(5, 6, 0, GPSResult.ResultCode.Error, false)]
    [InlineData(5, 0, 1, GPSResult.ResultCode.Error, false)]
    [InlineData(5, 0, 2, GPSResult.ResultCode.LocationDisabled, false)]
    [InlineData(5, 0, 3, GPSResult.ResultCode.LocationWhenInUseNotGranted, false)]
    public async Task PositionIsMappedFromTheFix(double accuracy, int minutesOld, int fault, GPSResult.ResultCode expected, bool working)
    {
        _params.GPSActive = true;
        _params.GPSMinAccuracy = 20;
        // Fault 1 returns a fix at 0,0, faults 2 and 3 throw, and otherwise a fix of the row's
        // accuracy and age is returned. With GPSMinAccuracy 20, accuracy 50 stays usable but is
        // flagged, while a fix six minutes old counts as an error.
        Geo.Next = () => fault switch
        {
            1 => new Location(0, 0) { Accuracy = accuracy, Timestamp = DateTimeOffset.Now },
            2 => throw new FeatureNotEnabledException(),
            3 => throw new PermissionException("denied"),
            _ => new Location(47.5, 8.7) { Accuracy = accuracy, Timestamp = DateTimeOffset.Now.AddMinutes(-minutesOld) }
        };

        var result = await new Page().Position();

        Assert.Equal(expected, result.Result);
        Assert.Equal(working, _params.GPSWorking);
        Assert.Equal(working ? 47.5 : 0, result.LAT);
        // Only the thrown faults produce a notice, and IsLoading is cleared on every path.
        Assert.Equal(fault >= 2, _notifier.Shown.Count == 1);
        Assert.Equal(string.Empty, _params.IsLoading);
    }

    [Fact]
    public async Task UnansweredServerSetsOffline()
    {
        // Nothing answers on port 1 of the loopback address, so the call fails with a
        // CommunicationException.
        _params.WebServiceUri = "http://127.0.0.1:1/";
        _params.Offline = false;
        Exception failure = null;

        // SafeCallWcfService hands the failure to the callback, marks the app offline and writes
        // the method name and exception type to the protocol.
        await WcfCallHelper.SafeCallWcfService("SaveToLog",
            () => new Page().GetServiceClient(5).SaveToLogAsync(new Login(), "x"), ex => failure = ex);

        Assert.IsAssignableFrom<CommunicationException>(failure);
        Assert.True(_params.Offline);
        Assert.False(_params.InternetWorking);
        Assert.Contains("SaveToLog failed (CommunicationException)", _settings.GetProtocol());
    }

    [Fact]
    public async Task LogReachesServerWithTheHashedLogin()
    {
        // Port 0 lets the system choose a free port; server.Url holds the one in use.
        var server = await StandInServer.Start("http://127.0.0.1:0");
        try
        {
            _params.WebServiceUri = server.Url + "/";
            SessionObject.Instance.WSLogin = new Login
            {
                AppCode = "demo", CompanyNumber = "100", Initials = "ab", PasswordHash = new Encryptor().Encrypt("secret1", "demo", "100", "ab")
            };

            Assert.True(new ConnectivityService().HasInternet());
            await WebLogService.Instance.SendLogToServer("Come", "GPS weak");

            Assert.Equal("Come: GPS weak", Assert.Single(server.Store.Logs[1]));
        }
        finally
        {
            // Stopped in finally so the server shuts down even when an assert fails.
            await server.App.StopAsync();
        }
    }
}
