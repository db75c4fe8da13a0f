extern alias StandIn;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SkiaSharp;
using StandIn::Server;
using StandInPhone;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Attendance jobs by use (come/go, offline, confirm, QR code, role, support log): the stand-in phone on a
/// fresh storage folder, the stand-in server in-process.</summary>
public class AttendanceJobTests : IAsyncLifetime
{
    StandInServer _server;
    Phone _phone;
    readonly string _folder = Directory.CreateTempSubdirectory("pze").FullName;

    public async Task InitializeAsync() => _server = await StandInServer.Start("http://127.0.0.1:0");

    public Task DisposeAsync()
    {
        _phone?.Stop();
        return _server.App.StopAsync();
    }

    User Usr(string initials) => _server.Store.Users.Single(u => u.Initials == initials);
    List<Booking> Visits(string initials) => _server.Store.Bookings.Where(b => b.Kind == "PZE" && b.UserId == Usr(initials).Id).ToList();

    /// <summary>Starts the app and logs the user in; "ab" gets no job recording, so come stays on the main page.</summary>
    string LogIn(string initials = "ab", string password = "secret1")
    {
        Usr("ab").Settings.AllowBDE = false;
        var p = _phone = Phone.Start(_folder, _server.Url + "/");
        var entries = Regex.Matches(p.Screen, @"(\d+)\. entry ").Select(m => m.Groups[1].Value).ToList();
        foreach (var (entry, text) in entries.Zip(new[] { "demo", "100", initials, password })) p.Run($"type {entry} {text}");
        return p.Run("menu 1");
    }

    string Run(string command) => _phone.Run(command);

    /// <summary>Taps the first element whose line holds the text and waits for what the tap starts.</summary>
    string Tap(string text)
    {
        Run($"tap {Regex.Match(_phone.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(text)).Groups[1].Value}");
        return Run("wait 0.5");
    }

    string Menu(string item)
    {
        Run($"menu {Regex.Match(_phone.Screen, @"(\d)\.menu\.png").Groups[1].Value}");
        return Run("answer " + item);
    }

    /// <summary>A picture of a QR code holding the text.</summary>
    string QrPicture(string text)
    {
        var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new() { Width = 200, Height = 200 } }.Write(text);
        using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888));
        Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
        var file = Path.Combine(_folder, text + ".png");
        File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        return file;
    }

    [Fact]
    public void ComeOnlineRecordsTheVisitWithPositionAndGoClosesIt()
    {
        Usr("ab").Settings.GPSActive = true;
        LogIn();
        Run("gps 48.2083 16.3739");
        Assert.Contains("label Expected end:", Tap("image start.png"));
        var visit = Assert.Single(Visits("ab"));
        Assert.Equal(("K1000", 48.2083f, null), (visit.Client, visit.Lat, visit.Go));
        Assert.Contains("image start.png", Tap("image end.png"));
        Assert.NotNull(visit.Go);
        Assert.Contains("image end.png", Tap("image start.png"));
        Assert.Equal("K1000", Visits("ab")[1].Client);
    }

    [Fact]
    public void OfflineGoAndComeAreQueuedAndSentInOrderWhenTheNetworkReturns()
    {
        LogIn();
        Tap("image start.png");
        Run("net off");
        Tap("image end.png");
        Assert.Contains("label Offline mode", Tap("image start.png"));
        Assert.Single(Visits("ab"));
        var screen = Run("net on");
        Assert.DoesNotContain("Offline mode", screen);
        Assert.Contains("image end.png", screen);
        var visits = Visits("ab");
        Assert.Equal(2, visits.Count);
        Assert.True(visits[0].Go <= visits[1].Come && visits[1].Go == null && visits[1].Client == "K1000");
    }

    [Fact]
    public void ComeWhileAVisitIsOpenAsksAndSendsTheAnswerAsConfirmation()
    {
        LogIn();
        _server.Store.Bookings.Add(new Booking { Id = 1, Kind = "PZE", UserId = Usr("ab").Id, Client = "K1000", Come = DateTime.Now.AddHours(-1) });
        Assert.Contains("prompt: Still open", Tap("image start.png"));
        Assert.Contains("image end.png", Run("answer Forgot to go yesterday"));
        var visits = Visits("ab");
        Assert.Equal(2, visits.Count);
        Assert.NotNull(visits[0].Go);
        Assert.Equal("Forgot to go yesterday", visits[1].Confirmation);
    }

    [Fact]
    public void QrRoleComesAndGoesWithTheScannedCode()
    {
        LogIn("cd", "secret2");
        Run("gps 48.2736 16.4111");
        var code = QrPicture("K3000");
        Assert.Contains("Scan the QR code", Tap("image start.png"));
        Assert.Contains("label Clinic North, Brünner Strasse 68", Run($"camera {code}"));
        var visit = Assert.Single(Visits("cd"));
        Assert.Equal(("K3000", 2), (visit.Client, visit.RoleId));
        Tap("image end.png");
        Assert.Contains("image start.png", Run($"camera {code}"));
        Assert.NotNull(visit.Go);
    }

    [Fact]
    public void RoleChangeLogsInAgainWithTheChosenRole()
    {
        LogIn("cd", "secret2");
        Assert.Matches(@"sheet: Change role\s+\[Planned missions\] \[Cancel\]", Menu("Change role"));
        var screen = Run("answer Planned missions");
        Assert.Contains("label Planned missions", screen);
        Assert.Contains("label >", screen);
        Run("gps 48.1987 16.3418");
        Tap("image start.png");
        var visit = Assert.Single(Visits("cd"));
        Assert.Equal((3, 501), (visit.RoleId, visit.MissionId));
    }

    [Fact]
    public void SendLogToSupportPutsTheProtocolIntoTheServersLog()
    {
        LogIn();
        Menu("Send log to support");
        Assert.Contains(_server.Store.Logs[Usr("ab").Id], l => l.Contains("Login Completed"));
    }
}
