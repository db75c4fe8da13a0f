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
        Sees(p, "image start.png");
        return p;
    }

    /// <summary>Asserts that the screen comes to show (or no longer show) the text: a command may return while the app is still at work.</summary>
    static string Sees(Phone p, string text, bool shown = true)
    {
        for (var i = 0; i < 100 && p.Screen.Contains(text) != shown; i++) p.Run("show");
        Assert.Equal(shown, p.Screen.Contains(text));
        return p.Screen;
    }

    /// <summary>Taps the first element on screen whose line holds the text.</summary>
    static string Tap(Phone p, string text) =>
        p.Run("tap " + Regex.Match(p.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(text)).Groups[1].Value);

    static string Number(Phone p, string kind, int nth = 0) => Regex.Matches(p.Screen, $@"(\d+)\. {kind}")[nth].Groups[1].Value;

    [Fact]
    public void MissionsBrowseRefreshOpenTheMapAndComeUsesTheSelectedOne()
    {
        var p = LogIn("cd");
        Sees(p, "Mall West (K2000)");
        _server.Store.Missions.Add(new PlannedMission { ID = 509, UserId = 2, Client = "K3000", Hour = 6, Hours = 1, Menge = 1 });
        p.Run("menu 1");
        p.Run("answer Refresh missions");
        Sees(p, "Clinic North (K3000)");
        Tap(p, "label >");
        Sees(p, "Mall West (K2000)");
        Tap(p, "label <");
        Sees(p, "Clinic North (K3000)");
        Tap(p, "link Map");
        Sees(p, "~ open: https://www.google.com/maps/search/?api=1&query=Br");
        p.Run("gps 48.2735 16.4110");
        Tap(p, "image start.png");
        Sees(p, "label Clinic North, Brünner Strasse 68");
        Assert.Equal((509, "K3000"), (Visit.MissionId.Value, Visit.Client));
    }

    [Fact]
    public void LeavingTheSiteEndsTheVisitAndGpsOffShowsTheWarning()
    {
        var p = LogIn("cd");
        p.Run("gps 48.1986 16.3417");
        Tap(p, "image start.png");
        Sees(p, "image end.png");
        p.Run("gps 48.2100 16.3417");
        Assert.DoesNotContain("You left the site", p.Run("wait 3500"));
        p.Run("wait 200");
        Sees(p, "You left the site, so your visit was ended.");
        Sees(p, "image start.png");
        Assert.Equal(48.21f, Visit.GoLat, 3);
        p.Run("answer OK");
        p.Run("gps off");
        Tap(p, "image start.png");
        Sees(p, "menu: 1.warning_gps.png");
        p.Run("answer OK");
        p.Run("menu 1");
        Sees(p, "-- alert: Warning\n   Please switch on the location services.");
    }

    [Fact]
    public void ComeSetsTheReminderThatFiresAndGoCancelsIt()
    {
        User("ab").Settings.AllowBDE = false;
        var p = LogIn("ab");
        Tap(p, "image start.png");
        Sees(p, "image end.png");
        Assert.DoesNotContain("notification:", p.Run("wait 28000"));
        p.Run("wait 1000");
        Sees(p, "-- notification: BraleTec Alarm: Your visit time is over.\n   Head office");
        Tap(p, "image end.png");
        Assert.DoesNotContain("notification:", Sees(p, "image start.png"));
        Assert.NotNull(Visit.Go);
    }

    [Fact]
    public void EvaluationShowsNameBalanceAndTheServersReport()
    {
        var p = LogIn("ab");
        _server.Store.Bookings.Add(new Booking { Id = 1, Kind = "PZE", UserId = 1, Client = "K1000", Come = DateTime.Today.AddHours(8), Go = DateTime.Today.AddHours(12) });
        Tap(p, "image analyses.png");
        Sees(p, "[Visits] [Hours per day]");
        p.Run("answer Visits");
        Sees(p, "label Berger Anna +0.50 h");
        Sees(p, "Head office | 08:00 | 12:00 | 4.00");
    }

    [Fact]
    public void AbsenceIsAddedEditedAndDeleted()
    {
        var p = LogIn("ab");
        p.Run("menu 1");
        p.Run("answer Absences");
        p.Run("menu 1");
        var year = DateTime.Today.Year;
        Sees(p, "picker Reason");
        p.Run($"date {Number(p, "date")} {year}-12-21");
        p.Run($"date {Number(p, "date", 1)} {year}-12-23");
        Assert.Contains("switch on (disabled)", p.Screen);
        p.Run($"pick {Number(p, "picker")} Training");
        p.Run($"type {Number(p, "editor")} course");
        Tap(p, "image erp_save.png");
        Sees(p, "label Training (3)");
        var stored = _server.Store.Absences[1].Single();
        Assert.Equal((new DateTime(year, 12, 21), new DateTime(year, 12, 23, 23, 59, 59), true, "course"), (stored.DateFrom, stored.DateTo, stored.AllDay, stored.Notice));
        Tap(p, $"label 21.12.{year}");
        Sees(p, "image erp_edit.png");
        Tap(p, "image erp_edit.png");
        p.Run($"pick {Number(p, "picker")} Sick leave");
        Tap(p, "image erp_save.png");
        Sees(p, "label Sick leave (3)");
        Assert.Equal(2, _server.Store.Absences[1].Single().ReasonID);
        Tap(p, $"label 21.12.{year}");
        Sees(p, "image erp_delete.png");
        Tap(p, "image erp_delete.png");
        p.Run("answer Yes");
        Sees(p, "menu: 1.Add");
        Sees(p, "21.12.", shown: false);
        Assert.Empty(_server.Store.Absences[1]);
    }
}
