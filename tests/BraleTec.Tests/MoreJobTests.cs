extern alias StandIn;
using System.Text.RegularExpressions;
using StandIn::Server;
using StandInPhone;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Missions, GPS tracking, reminder alarm, evaluations and absences by use: the stand-in phone against the in-process server.</summary>
public class MoreJobTests : IAsyncLifetime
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

    User User(string initials) => _server.Store.Users.Single(u => u.Initials == initials);
    Booking Visit => _server.Store.Bookings.Last(b => b.Kind == "PZE");

    /// <summary>Starts the app on a fresh folder and logs in; cd gets the mission role only.</summary>
    Phone LogIn(string initials)
    {
        if (initials == "cd") User("cd").RoleIds = [3];
        var p = _phone = Phone.Start(_folder, _server.Url + "/");
        var entries = Regex.Matches(p.Screen, @"(\d+)\. entry ").Select(m => m.Groups[1].Value);
        foreach (var (entry, text) in entries.Zip(new[] { "demo", "100", initials, User(initials).Password })) p.Run($"type {entry} {text}");
        p.Run("menu 1");
        return p;
    }

    /// <summary>Taps the first element on screen whose line holds the text.</summary>
    static string Tap(Phone p, string text) =>
        p.Run("tap " + Regex.Match(p.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(text)).Groups[1].Value);

    static string Activity(Phone p, string button)
    {
        Tap(p, "image " + button);
        return p.Run("wait 1");
    }

    [Fact]
    public void MissionsBrowseRefreshOpenTheMapAndComeUsesTheSelectedOne()
    {
        var p = LogIn("cd");
        Assert.Contains("Mall West (K2000)", p.Screen);
        _server.Store.Missions.Add(new PlannedMission { ID = 509, UserId = 2, Client = "K3000", Hour = 6, Hours = 1, Menge = 1 });
        p.Run("menu 1");
        Assert.Contains("Clinic North (K3000)", p.Run("answer Refresh missions"));
        Assert.Contains("Mall West (K2000)", Tap(p, "label >"));
        Assert.Contains("Clinic North (K3000)", Tap(p, "label <"));
        Assert.Contains("~ open: https://www.google.com/maps/search/?api=1&query=Br", Tap(p, "link Map"));
        p.Run("gps 48.2735 16.4110");
        Assert.Contains("label Clinic North, Brünner Strasse 68", Activity(p, "start.png"));
        Assert.Equal((509, "K3000"), (Visit.MissionId.Value, Visit.Client));
    }

    [Fact]
    public void LeavingTheSiteEndsTheVisitAndGpsOffShowsTheWarning()
    {
        var p = LogIn("cd");
        p.Run("gps 48.1986 16.3417");
        Activity(p, "start.png");
        p.Run("gps 48.2100 16.3417");
        Assert.DoesNotContain("You left the site", p.Run("wait 3500"));
        var screen = p.Run("wait 200");
        Assert.Contains("You left the site, so your visit was ended.", screen);
        Assert.Contains("image start.png", screen);
        Assert.Equal(48.21f, Visit.GoLat, 3);
        p.Run("answer OK");
        p.Run("gps off");
        Assert.Contains("menu: 1.warning_gps.png", Activity(p, "start.png"));
        p.Run("answer OK");
        Assert.Contains("-- alert: Warning\n   Please switch on the location services.", p.Run("menu 1"));
    }

    [Fact]
    public void ComeSetsTheReminderThatFiresAndGoCancelsIt()
    {
        User("ab").Settings.AllowBDE = false;
        var p = LogIn("ab");
        Activity(p, "start.png");
        Assert.DoesNotContain("notification:", p.Run("wait 28000"));
        Assert.Contains("-- notification: BraleTec Alarm: Your visit time is over.\n   Head office", p.Run("wait 1000"));
        Assert.DoesNotContain("notification:", Activity(p, "end.png"));
        Assert.NotNull(Visit.Go);
    }

    [Fact]
    public void EvaluationShowsNameBalanceAndTheServersReport()
    {
        var p = LogIn("ab");
        _server.Store.Bookings.Add(new Booking { Id = 1, Kind = "PZE", UserId = 1, Client = "K1000", Come = DateTime.Today.AddHours(8), Go = DateTime.Today.AddHours(12) });
        Assert.Contains("[Visits] [Hours per day]", Tap(p, "image analyses.png"));
        var screen = p.Run("answer Visits");
        Assert.Contains("label Berger Anna +0.50 h", screen);
        Assert.Contains("Head office | 08:00 | 12:00 | 4.00", screen);
    }

    [Fact]
    public void AbsenceIsAddedEditedAndDeleted()
    {
        var p = LogIn("ab");
        p.Run("menu 1");
        p.Run("answer Absences");
        p.Run("menu 1");
        var year = DateTime.Today.Year;
        p.Run($"date {Regex.Match(p.Screen, @"(\d+)\. date").Groups[1].Value} {year}-12-21");
        p.Run($"date {Regex.Matches(p.Screen, @"(\d+)\. date")[1].Groups[1].Value} {year}-12-23");
        Assert.Contains("switch on (disabled)", p.Screen);
        p.Run("pick " + Regex.Match(p.Screen, @"(\d+)\. picker").Groups[1].Value + " Training");
        p.Run("type " + Regex.Match(p.Screen, @"(\d+)\. editor").Groups[1].Value + " course");
        Assert.Contains("label Training (3)", Tap(p, "image erp_save.png"));
        var stored = _server.Store.Absences[1].Single();
        Assert.Equal((new DateTime(year, 12, 21), new DateTime(year, 12, 23, 23, 59, 59), true, "course"), (stored.DateFrom, stored.DateTo, stored.AllDay, stored.Notice));
        Tap(p, $"label 21.12.{year}");
        Tap(p, "image erp_edit.png");
        p.Run("pick " + Regex.Match(p.Screen, @"(\d+)\. picker").Groups[1].Value + " Sick leave");
        Assert.Contains("label Sick leave (3)", Tap(p, "image erp_save.png"));
        Assert.Equal(2, _server.Store.Absences[1].Single().ReasonID);
        Tap(p, $"label 21.12.{year}");
        Assert.Contains("Delete this absence?", Tap(p, "image erp_delete.png"));
        Assert.DoesNotContain("21.12.", p.Run("answer Yes"));
        Assert.Empty(_server.Store.Absences[1]);
    }
}
