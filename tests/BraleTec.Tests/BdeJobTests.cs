/*
 * Drives the app's job recording page and its remark and picture screens against the test server,
 * then checks jobs, event infos and pictures in the server's store and the app's local SQLite
 * queue. Tests reach the job page through ComeToTheJobPage, which first logs in and starts a
 * visit. Picture writes PNGs of a single colour, so Colors can tell stored pictures apart by
 * decoding one pixel. Several tests lower Store.MaxReceivedMessageSize so the server refuses large
 * messages, then raise it again to check that queued remarks or pictures go out later. The last
 * test also holds the store's lock to let the two uploads through in a chosen order.
 */
extern alias StandIn;
using BraleTec.Model;
using SkiaSharp;
using SQLite;
using StandIn::Server;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Job recording, remarks with pictures and pending uploads by use.</summary>
public class BdeJobTests : PhoneJobTest
{
    /// <summary>Logs user ab in and comes: the job page opens by itself.</summary>
    void ComeToTheJobPage()
    {
        LogIn();
        Tap("image start.png");
        Sees("== Job ==");
    }

    /// <summary>A picture of one colour for the phone's camera and gallery.</summary>
    string Picture(SKColor color)
    {
        // The name comes from the colour's text form, so each colour gets its own file and using a
        // colour again overwrites it.
        var file = Path.Combine(_folder, color + ".png");
        using var bitmap = new SKBitmap(40, 30);
        bitmap.Erase(color);
        File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        return file;
    }

    /// <summary>Gives the open picture source choice a picture, a second after the last: the app names them by the second.</summary>
    void Pick(SKColor color, string source) => Run("wait 1", "camera " + Picture(color), "answer " + source);

    void OpenAddition(string choice, string comment) => Run("menu 1", "answer " + choice, $"type {{editor}} {comment}");

    /// <summary>
    /// One pixel is enough because each picture is a single colour and PNG keeps it exactly; the
    /// order follows the order in which the pictures were stored.
    /// </summary>
    static SKColor[] Colors(EventInfo e) => e.Pictures.Select(b => SKBitmap.Decode(b).GetPixel(0, 0)).ToArray();

    /// <summary>
    /// Jobs of every user, read again on each access.
    /// </summary>
    List<Booking> Jobs => _server.Store.Bookings.Where(b => b.Kind == "BDE").ToList();

    [Fact]
    public void StartAndEndAJobWithWorkCodeAndCommission()
    {
        ComeToTheJobPage();
        Run("pick {picker Work} W20 Window cleaning");
        Run("pick {picker Commission} C-2002 Service contract Clinic North");
        Tap("image start.png");
        // While the job is open, the work picker keeps the chosen code but is disabled.
        Sees("picker Work: W20 Window cleaning {W10 Cleaning | W20 Window cleaning | W30 Maintenance} (disabled)");
        Sees("label Head office, Ringstrasse 1, 1010 Wien");
        Sees("label Expected end: ");
        var job = Assert.Single(Jobs);
        Assert.Equal(("W20", "C-2002", null), (job.WorkCode, job.Commission, job.Go));
        Start();
        Sees("picker Work: W20 Window cleaning {");
        Sees("picker Commission: C-2002 Service contract Clinic North {");
        Tap("image end.png");
        Sees("image start.png");
        // The server's Stop copies the work code and commission of the end request into the go
        // fields, so these show what the app sent at the end.
        Assert.Equal(("W20", "C-2002"), (job.GoWorkCode, job.GoCommission));
        Assert.NotNull(job.Go);
    }

    [Fact]
    public void AReasonAskedForAtTheEndThatCannotBeSentLeavesThePageUsable()
    {
        ComeToTheJobPage();
        Tap("image start.png");
        Sees("image end.png");
        Jobs.Single().Go = DateTime.Now; // ended elsewhere: the server asks for a reason for this end
        Tap("image end.png");
        Sees("-- prompt: Nothing open");
        // The network goes off before the answer, so the reason for the lone end cannot be sent;
        // the page must neither crash nor stay in its loading state.
        var screen = Run("net off", "answer forgot");
        Assert.DoesNotContain("app error", screen);
        Sees("-- loading", shown: false);
    }

    [Fact]
    public void AJobIsStartedWhenTheCompanyHasNoCommissions()
    {
        // With no commissions, the job must still start, taking the first work code.
        _server.Store.Commissions = [];
        ComeToTheJobPage();
        Tap("image start.png");
        Sees("image end.png");
        Assert.Equal("W10", Assert.Single(Jobs).WorkCode);
    }

    [Fact]
    public void BookAJobAfterwardsWithATime()
    {
        ComeToTheJobPage();
        Assert.Contains("image save.png", Run("time {time 00:00} 08:30"));
        Tap("image save.png");
        // After saving, the time field is back at 00:00.
        Assert.Contains("time 00:00", Sees("image start.png"));
        var job = Assert.Single(Jobs);
        // The job is recorded with its come at the start of today and its go at the typed 08:30.
        Assert.Equal((DateTime.Today, DateTime.Today.AddHours(8.5)), (job.Come, job.Go));
        Assert.Equal(("W10", "C-2001"), (job.WorkCode, job.Commission));
    }

    [Fact]
    public void OfflineStartAndEndAreQueuedAndSentWhenTheNetworkReturns()
    {
        ComeToTheJobPage();
        Run("net off");
        Sees("label Offline mode");
        Tap("image start.png");
        Tap("image end.png");
        Sees("image start.png");
        // Start and end were both queued on the phone, so the server has no job yet.
        Assert.Empty(Jobs);
        Run("net on");
        Sees("Offline mode", shown: false);
        var job = Assert.Single(Jobs);
        // When the queue is sent, the start still arrives before the end.
        Assert.True(job.Come < job.Go);
        Assert.Equal(("W10", "C-2001"), (job.WorkCode, job.Commission));
    }

    [Fact]
    public void RemarksWithPicturesForTheOpenVisitAndTheOpenJob()
    {
        // A limit of two pictures lets the camera button disappear once two are picked.
        _server.Store.Users[0].Settings.MaxPictureCount = 2;
        ComeToTheJobPage();
        OpenAddition("Attendance Addition", "Door was locked");
        Tap("button camera.png");
        Pick(SKColors.Red, "Take picture");
        Tap("button camera.png");
        Pick(SKColors.Blue, "Choose from gallery");
        Sees("camera.png", shown: false);
        Tap("image");
        Run("answer Replace");
        Pick(SKColors.Green, "Take picture");
        // The second picture, the blue one, is deleted, which brings the camera button back since
        // the count is below the limit again.
        Run("tap {image+1}", "answer Delete", "answer Yes");
        Sees("button camera.png");
        Run("menu 1");
        Tap("image start.png");
        Sees("image end.png");
        OpenAddition("Job Addition", "Ladder needed");
        Tap("button camera.png");
        Pick(SKColors.Red, "Choose from gallery");
        Run("menu 1");
        Sees("== Job ==");
        var visit = _server.Store.EventInfos.Single(e => e.Text == "Door was locked");
        Assert.Equal("PZE", _server.Store.Bookings.Single(b => b.Id == visit.BookingId).Kind);
        // Only the replacing green picture is left of the three picked for the visit.
        Assert.Equal(new[] { SKColors.Green }, Colors(visit));
        var job = _server.Store.EventInfos.Single(e => e.Text == "Ladder needed");
        Assert.Equal(Jobs.Single().Id, job.BookingId);
        Assert.Equal(new[] { SKColors.Red }, Colors(job));
    }

    [Fact]
    public void ARemarkWrittenOfflineIsQueuedForTheOpenVisit()
    {
        ComeToTheJobPage();
        Run("net off");
        Sees("label Offline mode");
        Menu("Attendance Addition");
        Run("type {editor} Gate closed", "menu 1");
        Sees("== Job ==");
        var visit = _server.Store.Bookings.Single(b => b.Kind == "PZE");
        using (var db = new SQLiteConnection(Path.Combine(_folder, "files", "BraleTec.db")))
        {
            var remark = db.Table<RemarkOfflineData>().Single();
            // The remark is queued for the visit with the visit's ID in both PZE fields, and 0 as
            // job ID because no job is meant.
            Assert.Equal(("Gate closed", visit.Id, visit.Id, 0), (remark.EventInfoRemark, remark._PZEID, remark._OfflinePZEID, remark._BDEID));
        }
    }

    [Fact]
    public void ARemarkTheServerRefusesIsReportedAndThePageCloses()
    {
        ComeToTheJobPage();
        OpenAddition("Attendance Addition", "Gate closed");
        // A limit of 100 bytes makes the server refuse the remark, so the app must show an error
        // rather than crash.
        _server.Store.MaxReceivedMessageSize = 100;
        var screen = Run("menu 1");
        Assert.DoesNotContain("app error", screen);
        Sees("-- alert: Error");
        Run("answer OK");
        Sees("== Job ==");
        _server.Store.MaxReceivedMessageSize = long.MaxValue;
        // Turning the network off and on again sets off sending the queued remark.
        Run("net off", "net on");
        Until(_ => _server.Store.EventInfos.Any(e => e.Text == "Gate closed"));
        // The remark must reach the server exactly once, even after being refused first.
        Assert.Single(_server.Store.EventInfos, e => e.Text == "Gate closed");
    }

    [Fact]
    public void APictureTheServerRefusesIsPendingUntilARetrySendsIt()
    {
        ComeToTheJobPage();
        Tap("image start.png");
        Sees("image end.png");
        OpenAddition("Job Addition", "Broken window");
        Tap("button camera.png");
        Pick(SKColors.Red, "Take picture");
        // A limit of 4000 bytes still lets the remark through but refuses the picture upload,
        // which is why the remark exists while its picture stays pending.
        _server.Store.MaxReceivedMessageSize = 4000;
        Run("menu 1");
        Sees("image server_warning.png");
        var remark = _server.Store.EventInfos.Single(e => e.Text == "Broken window");
        Tap("image server_warning.png");
        Sees($"ID {remark.Id} Role BDE");
        Run("menu 1");
        Sees("button warning.png");
        Assert.Empty(remark.Pictures);
        Run("back");
        var log = Path.Combine(_folder, "Documents", "Protocol.txt");
        int Uploads() => File.ReadAllText(log).Split("Attempt to send pictures").Length - 1;
        var before = Uploads(); // eight ticks of the retry timer: one upload each
        for (var tick = 0; tick < 8; tick++) Run("wait 15");
        // One more or one fewer than eight allows for where the first tick falls within the waits.
        Assert.InRange(Uploads() - before, 7, 9);
        _server.Store.MaxReceivedMessageSize = long.MaxValue;
        // Sixteen is more than the fifteen of one tick, so at least one retry runs after the limit
        // is lifted.
        Run("wait 16");
        Sees("server_warning.png", shown: false);
        Until(_ => remark.Pictures.Count > 0);
        Assert.Equal(new[] { SKColors.Red }, Colors(remark));
    }

    [Fact]
    public void AResendByHandGoesOnWhenTheRetryTimerClearsAPictureItSent()
    {
        ComeToTheJobPage();
        Tap("image start.png");
        Sees("image end.png");
        OpenAddition("Job Addition", "Two windows");
        Tap("button camera.png");
        Pick(SKColors.Red, "Take picture");
        Tap("button camera.png");
        Pick(SKColors.Blue, "Take picture");
        _server.Store.MaxReceivedMessageSize = 4000;
        Run("menu 1");
        Tap("image server_warning.png");
        // Splitting on the text gives three parts when it appears twice, one error status for each
        // picture.
        Until(s => s.Split("Status Error").Length == 3);
        var remark = _server.Store.EventInfos.Single(e => e.Text == "Two windows");
        var log = Path.Combine(_folder, "Documents", "Protocol.txt");
        int Uploads() => File.ReadAllText(log).Split("Attempt to send pictures").Length - 1;
        var store = _server.Store;
        Monitor.Enter(store); // the server answers no upload while the test holds its store
        try
        {
            store.MaxReceivedMessageSize = long.MaxValue;
            var before = Uploads();
            var refresh = Task.Run(() => Run("menu 1")); // Refresh: the pictures go out by hand, the command returns once both are done
            // The first upload is logged but blocked on the store's lock, since the server answers
            // no upload while the lock is held.
            Assert.True(SpinWait.SpinUntil(() => Uploads() > before, 30000));
            Monitor.Exit(store);
            // Monitor is bound to a thread, and SpinUntil runs this check on the test's own
            // thread, so the lock taken here is released by the Exit calls further down.
            Assert.True(SpinWait.SpinUntil(() => // lets the first picture in, then holds the second
            {
                Monitor.Enter(store);
                if (remark.Pictures.Count > 0) return true;
                Monitor.Exit(store);
                return false;
            }, 30000));
            // Both attempts are logged while the second is held back by the lock.
            Assert.True(SpinWait.SpinUntil(() => Uploads() - before == 2, 30000));
            Thread.Sleep(16000); // a tick of the retry timer clears the sent picture meanwhile
            Monitor.Exit(store);
            Assert.DoesNotContain("app error", refresh.Result);
        }
        finally
        {
            // Releases the lock only if it is still held, so an assertion that fails mid-way does
            // not leave the server blocked for later tests.
            if (Monitor.IsEntered(store)) Monitor.Exit(store);
        }
        Sees("Status SentOK");
        // Exactly two pictures means neither the timer nor the resend by hand stored one twice.
        Assert.Equal(new[] { SKColors.Blue, SKColors.Red }, Colors(remark));
    }
}
