extern alias StandIn;
using System.Text.RegularExpressions;
using SkiaSharp;
using StandIn::Server;
using StandInPhone;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Job recording, remarks with pictures and pending uploads by use: the stand-in phone and the in-process server.</summary>
public class BdeJobTests : IAsyncLifetime
{
    StandInServer _server;
    Phone _phone;
    readonly string _folder = Directory.CreateTempSubdirectory("phone").FullName;

    public async Task InitializeAsync() => _server = await StandInServer.Start("http://127.0.0.1:0");

    public Task DisposeAsync()
    {
        _phone?.Stop();
        return _server.App.StopAsync();
    }

    /// <summary>Logs user ab in and comes: the job page opens by itself.</summary>
    Phone ComeToTheJobPage()
    {
        var p = _phone = Phone.Start(_folder, _server.Url + "/");
        var entries = Regex.Matches(p.Screen, @"(\d+)\. entry ").Select(m => m.Groups[1].Value).ToList();
        foreach (var (entry, text) in entries.Zip(new[] { "demo", "100", "ab", "secret1" })) p.Run($"type {entry} {text}");
        p.Run("menu 1");
        p.Run($"tap {No(p, "image start.png")}");
        Assert.Contains("== Job ==", p.Screen + p.Run("wait 1"));
        return p;
    }

    /// <summary>The number of the first element on screen whose line holds the text.</summary>
    static int No(Phone p, string text) => int.Parse(Regex.Match(p.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(text)).Groups[1].Value);

    static string Tap(Phone p, string text) => p.Run($"tap {No(p, text)}");

    /// <summary>A picture of one colour for the phone's camera and gallery.</summary>
    string Picture(SKColor color)
    {
        var file = Path.Combine(_folder, color + ".png");
        using var bitmap = new SKBitmap(40, 30);
        bitmap.Erase(color);
        File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        return file;
    }

    /// <summary>Gives the open picture source choice a picture, a second after the last: the app names them by the second.</summary>
    void Pick(Phone p, SKColor color, string source)
    {
        p.Run("wait 1");
        p.Run("camera " + Picture(color));
        p.Run("answer " + source);
    }

    static void OpenAddition(Phone p, string choice, string comment)
    {
        p.Run("menu 1");
        p.Run("answer " + choice);
        p.Run("wait 1");
        p.Run($"type {No(p, "editor")} {comment}");
    }

    static SKColor[] Colors(EventInfo e) => e.Pictures.Select(b => SKBitmap.Decode(b).GetPixel(0, 0)).ToArray();

    List<Booking> Jobs => _server.Store.Bookings.Where(b => b.Kind == "BDE").ToList();

    [Fact]
    public void StartAndEndAJobWithWorkCodeAndCommission()
    {
        var p = ComeToTheJobPage();
        p.Run($"pick {No(p, "picker Work")} W20 Window cleaning");
        p.Run($"pick {No(p, "picker Commission")} C-2002 Service contract Clinic North");
        Assert.Contains("picker Work: W20 Window cleaning {W10 Cleaning | W20 Window cleaning | W30 Maintenance} (disabled)", Tap(p, "image start.png"));
        var job = Assert.Single(Jobs);
        Assert.Equal(("W20", "C-2002", null), (job.WorkCode, job.Commission, job.Go));
        Assert.Contains("image start.png", Tap(p, "image end.png"));
        Assert.NotNull(job.Go);
    }

    [Fact]
    public void BookAJobAfterwardsWithATime()
    {
        var p = ComeToTheJobPage();
        Assert.Contains("image save.png", p.Run($"time {No(p, "time 00:00")} 08:30"));
        Assert.Contains("image start.png", Tap(p, "image save.png"));
        Assert.Contains("time 00:00", p.Screen);
        var job = Assert.Single(Jobs);
        Assert.Equal((DateTime.Today, DateTime.Today.AddHours(8.5)), (job.Come, job.Go));
        Assert.Equal(("W10", "C-2001"), (job.WorkCode, job.Commission));
    }

    [Fact]
    public void OfflineStartAndEndAreQueuedAndSentWhenTheNetworkReturns()
    {
        var p = ComeToTheJobPage();
        Assert.Contains("label Offline mode", p.Run("net off"));
        Tap(p, "image start.png");
        Assert.Contains("image start.png", Tap(p, "image end.png"));
        Assert.Empty(Jobs);
        Assert.DoesNotContain("Offline mode", p.Run("net on"));
        var job = Assert.Single(Jobs);
        Assert.True(job.Come < job.Go);
        Assert.Equal(("W10", "C-2001"), (job.WorkCode, job.Commission));
    }

    [Fact]
    public void RemarksWithPicturesForTheOpenVisitAndTheOpenJob()
    {
        _server.Store.Users[0].Settings.MaxPictureCount = 2;
        var p = ComeToTheJobPage();
        OpenAddition(p, "Attendance Addition", "Door was locked");
        Tap(p, "button camera.png");
        Pick(p, SKColors.Red, "Take picture");
        Tap(p, "button camera.png");
        Pick(p, SKColors.Blue, "Choose from gallery");
        Assert.DoesNotContain("camera.png", p.Screen);
        Tap(p, "image");
        p.Run("answer Replace");
        Pick(p, SKColors.Green, "Take picture");
        p.Run($"tap {No(p, "image") + 1}");
        p.Run("answer Delete");
        Assert.Contains("button camera.png", p.Run("answer Yes"));
        p.Run("menu 1");
        Tap(p, "image start.png");
        OpenAddition(p, "Job Addition", "Ladder needed");
        Tap(p, "button camera.png");
        Pick(p, SKColors.Red, "Choose from gallery");
        Assert.Contains("== Job ==", p.Run("menu 1"));
        var visit = _server.Store.EventInfos.Single(e => e.Text == "Door was locked");
        Assert.Equal("PZE", _server.Store.Bookings.Single(b => b.Id == visit.BookingId).Kind);
        Assert.Equal(new[] { SKColors.Green }, Colors(visit));
        var job = _server.Store.EventInfos.Single(e => e.Text == "Ladder needed");
        Assert.Equal(Jobs.Single().Id, job.BookingId);
        Assert.Equal(new[] { SKColors.Red }, Colors(job));
    }

    [Fact]
    public void APictureTheServerRefusesIsPendingUntilARetrySendsIt()
    {
        var p = ComeToTheJobPage();
        Tap(p, "image start.png");
        OpenAddition(p, "Job Addition", "Broken window");
        Tap(p, "button camera.png");
        Pick(p, SKColors.Red, "Take picture");
        _server.Store.MaxReceivedMessageSize = 4000;
        p.Run("menu 1");
        var remark = _server.Store.EventInfos.Single(e => e.Text == "Broken window");
        Assert.Contains($"ID {remark.Id} Role BDE", Tap(p, "image server_warning.png"));
        Assert.Contains("button warning.png", p.Run("menu 1"));
        Assert.Empty(remark.Pictures);
        p.Run("back");
        _server.Store.MaxReceivedMessageSize = long.MaxValue;
        Assert.DoesNotContain("server_warning.png", p.Run("wait 16"));
        Assert.Equal(new[] { SKColors.Red }, Colors(remark));
    }
}
