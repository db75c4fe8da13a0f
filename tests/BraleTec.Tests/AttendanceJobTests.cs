/*
 * Drives the phone app through the attendance flows against the in-process test server and checks
 * the visits its store holds afterwards. Each test logs a user in, works the screen through Tap,
 * Run and Menu, waits for text with Sees, and reads the resulting bookings from _server.Store.
 * QrPicture renders real QR codes as PNG files for the phone's camera, and SummerTime changes the
 * process-wide time zone for one test. The collection defined at the end turns off parallel
 * running for these tests, so that zone change reaches no test running at the same time.
 */
extern alias StandIn;
using System.Runtime.InteropServices;
using SkiaSharp;
using StandIn::Server;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Attendance jobs by use (come/go, offline, confirm, QR code, role, support log). One of them sets the
/// process's time zone, so they run apart from the other classes.</summary>
[Collection(nameof(TimeZoneSetting))]
public class AttendanceJobTests : PhoneJobTest
{
    /// <summary>"ab" gets no job recording, so come stays on the main page.</summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        User("ab").Settings.AllowBDE = false;
    }

    /// <summary>
    /// Queried anew on each call, so a list taken earlier misses later bookings; Where keeps the
    /// store's order, so index 1 is the second visit added for the user.
    /// </summary>
    List<Booking> Visits(string initials) => _server.Store.Bookings.Where(b => b.Kind == "PZE" && b.UserId == User(initials).Id).ToList();

    string QrPicture(string text) => QrPicture(text, _folder);

    /// <summary>A picture of a QR code holding the text, in the folder.</summary>
    internal static string QrPicture(string text, string folder)
    {
        // The writer's width and height are taken from its result rather than assumed to be 200,
        // because the buffer below is sized from them.
        var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new() { Width = 200, Height = 200 } }.Write(text);
        // ZXing's pixel data is 32-bit BGRA, which is why the bitmap uses Bgra8888 and can take
        // the bytes unchanged.
        using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888));
        // A raw copy into the bitmap's memory; it only fits because a Bgra8888 bitmap of this
        // width has rows of exactly width times four bytes, as the pixel buffer does.
        Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
        // The file is named after the text, so asking twice for the same code overwrites the same
        // file.
        var file = Path.Combine(folder, text + ".png");
        File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        return file;
    }

    /// <summary>Makes the local time zone one in daylight saving time now, until disposed.</summary>
    sealed class SummerTime : IDisposable
    {
        /// <summary>
        /// Captured before the constructor runs, so Dispose can put it back; when TZ was unset this
        /// is null, and setting null removes the variable again.
        /// </summary>
        readonly string _zone = Environment.GetEnvironmentVariable("TZ");

        public SummerTime()
        {
            // Vienna keeps summer time from late March to late October and Sydney from early
            // October to early April, so at any moment at least one of them is in daylight saving
            // time and First finds a zone.
            Environment.SetEnvironmentVariable("TZ", new[] { "Europe/Vienna", "Australia/Sydney" }.First(z => TimeZoneInfo.FindSystemTimeZoneById(z).IsDaylightSavingTime(DateTime.UtcNow)));
            // TimeZoneInfo caches the local zone, so without clearing it the changed TZ would not
            // show in TimeZoneInfo.Local.
            TimeZoneInfo.ClearCachedData();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TZ", _zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    /// <summary>In summer time; the server answers the go with code 0 alone, without its accepted flag.</summary>
    [Fact]
    public void ComeOnlineRecordsTheVisitWithPositionAndGoClosesIt()
    {
        using var summer = new SummerTime();
        // The server then answers the go with result 0 but _oAccepted false, and the test expects
        // the app to treat the go as done anyway.
        _server.Store.GoAccepted = false;
        User("ab").Settings.GPSActive = true;
        LogIn();
        Run("gps 48.2083 16.3739");
        Tap("image start.png");
        Sees("label Expected end:");
        var visit = Assert.Single(Visits("ab"));
        Assert.Equal(("K1000", 48.2083f, null), (visit.Client, visit.Lat, visit.Go));
        // In summer time the local offset differs from the standard one, so this checks that the
        // app sends the offset in force now.
        Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, visit.ComeOffset);
        Tap("image end.png");
        Sees("image start.png");
        Assert.NotNull(visit.Go);
        Tap("image start.png");
        Sees("image end.png");
        // The second come again lands at K1000: the server's Come fills an empty client code with
        // the user's own.
        Assert.Equal("K1000", Visits("ab")[1].Client);
    }

    [Fact]
    public void OfflineGoAndComeAreQueuedAndSentInOrderWhenTheNetworkReturns()
    {
        LogIn();
        Tap("image start.png");
        Sees("image end.png");
        Run("net off");
        Tap("image end.png");
        Sees("image start.png");
        Tap("image start.png");
        Sees("image end.png");
        Assert.Contains("label Offline mode", _phone.Screen);
        // With the network off, the go and the second come stay on the phone, so the server still
        // holds only the first visit.
        Assert.Single(Visits("ab"));
        Run("net on");
        Sees("Offline mode", shown: false);
        Assert.Contains("image end.png", _phone.Screen);
        var visits = Visits("ab");
        Assert.Equal(2, visits.Count);
        // The queued go must reach the server before the queued come, and the new visit stays
        // open.
        Assert.True(visits[0].Go <= visits[1].Come && visits[1].Go == null && visits[1].Client == "K1000");
    }

    [Fact]
    public void ComeWhileAVisitIsOpenAsksAndSendsTheAnswerAsConfirmation()
    {
        LogIn();
        // An open visit from an hour ago makes the server's Begin close it, open a new one and
        // answer with code 4 and the caption Still open.
        _server.Store.Bookings.Add(new Booking { Id = 1, Kind = "PZE", UserId = User("ab").Id, Client = "K1000", Come = DateTime.Now.AddHours(-1) });
        Tap("image start.png");
        Sees("prompt: Still open");
        // The answer goes to Reconfimation, whose pending handler writes it onto the new visit,
        // which is why index 1 is checked.
        Run("answer Forgot to go yesterday");
        Sees("image end.png");
        var visits = Visits("ab");
        Assert.Equal(2, visits.Count);
        Assert.NotNull(visits[0].Go);
        Assert.Equal("Forgot to go yesterday", visits[1].Confirmation);
    }

    [Fact]
    public void AConfirmationThatCannotBeSentIsReportedAndTheAppGoesOn()
    {
        LogIn();
        _server.Store.Bookings.Add(new Booking { Id = 1, Kind = "PZE", UserId = User("ab").Id, Client = "K1000", Come = DateTime.Now.AddHours(-1) });
        Tap("image start.png");
        Sees("prompt: Still open");
        Run("net off");
        var screen = Run("answer Forgot to go yesterday");
        Assert.DoesNotContain("app error", screen);
        Assert.DoesNotContain("-- loading:", screen);
        Sees("-- alert: Error");
        // The confirmation never reached the server, so its pending handler has not run and the
        // new visit has none.
        Assert.Null(Visits("ab")[1].Confirmation);
    }

    [Fact]
    public void QrRoleComesAndGoesWithTheScannedCode()
    {
        LogIn("cd");
        Run("gps 48.2736 16.4111");
        var code = QrPicture("K3000");
        Tap("image start.png");
        Sees("Scan the QR code");
        Run($"camera {code}");
        Sees("label Clinic North, Brünner Strasse 68");
        var visit = Assert.Single(Visits("cd"));
        // Role 2 is the role the app sent with the come, recorded by the server's Start.
        Assert.Equal(("K3000", 2), (visit.Client, visit.RoleId));
        Tap("image end.png");
        Sees("Scan the QR code");
        Run($"camera {code}");
        Sees("image start.png");
        Assert.NotNull(visit.Go);
    }

    [Fact]
    public void RoleChangeLogsInAgainWithTheChosenRole()
    {
        LogIn("cd");
        Menu("Change role");
        Assert.Matches(@"sheet: Change role\s+\[Planned missions\] \[Cancel\]", Sees("sheet: Change role"));
        Run("answer Planned missions");
        Sees("label Planned missions");
        Sees("label >");
        Run("gps 48.1987 16.3418");
        Tap("image start.png");
        Sees("image end.png");
        var visit = Assert.Single(Visits("cd"));
        Assert.Equal((3, 501), (visit.RoleId, visit.MissionId));
    }

    /// <summary>A visit ended by leaving the site leaves no trace: a later QR go scans, and a later visit of a role
    /// without tracking is not ended by the tracking of the QR visit before.</summary>
    [Fact]
    public void AfterTrackingEndedAVisitTheNextGoScansAndAVisitWithoutTrackingStays()
    {
        // A third role is given so that the Attendance role, which has no tracking, can be chosen
        // later in the same session.
        User("cd").RoleIds = [1, 2, 3];
        LogIn("cd", sees: "label Attendance");
        Menu("Change role");
        Run("answer Planned missions");
        Sees("label >");
        Run("gps 48.1986 16.3417");
        Tap("image start.png");
        Sees("image end.png");
        Run("gps 48.2100 16.3417", "wait 3700");
        Sees("You left the site, so your visit was ended.");
        Run("answer OK");
        Menu("Change role");
        Run("answer Sites (QR code)");
        Sees("label Sites (QR code)");
        Run("gps 48.2736 16.4111");
        var code = QrPicture("K3000");
        Tap("image start.png");
        Sees("Scan the QR code");
        Run($"camera {code}");
        Sees("image end.png");
        Tap("image end.png");
        Sees("Scan the QR code");
        Run($"camera {code}");
        Sees("image start.png");
        // Index 1 is the QR visit; index 0 is the one ended by leaving the site.
        Assert.NotNull(Visits("cd")[1].Go);
        Menu("Change role");
        Run("answer Attendance");
        Sees("label Attendance");
        Tap("image start.png");
        Sees("image end.png");
        Assert.DoesNotContain("You left the site", Run("wait 3700"));
        Assert.Null(Visits("cd")[2].Go);
    }

    [Fact]
    public void SendLogToSupportPutsTheProtocolIntoTheServersLog()
    {
        LogIn();
        Run("net off");
        Menu("Send log to support");
        Until(_ => File.ReadAllText(Path.Combine(_folder, "Documents", "Protocol.txt")).Contains("SaveToLog failed"));
        // The server adds the user's entry to Logs only when SaveToLog arrives, so no key means
        // nothing reached it.
        Assert.False(_server.Store.Logs.ContainsKey(User("ab").Id));
        Run("net on");
        Menu("Send log to support");
        Until(_ => _server.Store.Logs.ContainsKey(User("ab").Id));
        Assert.Contains(_server.Store.Logs[User("ab").Id], l => l.Contains("Login Completed"));
    }
}

/// <summary>
/// Turning parallelization off keeps other test collections from running while SummerTime has
/// changed TZ, which holds for the whole process.
/// </summary>
[CollectionDefinition(nameof(TimeZoneSetting), DisableParallelization = true)]
public class TimeZoneSetting;
