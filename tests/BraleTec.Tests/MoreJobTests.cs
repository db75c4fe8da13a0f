/*
 * Drives the phone app through a field worker's jobs by command and screen text: browsing and
 * refreshing missions, starting a visit by GPS, ending it when the position leaves the site, the
 * visit reminder, the evaluation report and the absence list. Each test logs in through the base
 * helpers, acts on the screen, then checks what the in-process server stored. Visit reads the
 * newest PZE booking, so an assertion on it must come after the tap that books or ends the visit.
 */
extern alias StandIn;
using StandIn::Server;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Missions, GPS tracking, reminder alarm, evaluations and absences by use.</summary>
public class MoreJobTests : PhoneJobTest
{
    /// <summary>cd gets the mission role only.</summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Must follow the base call, because the user lives in the store of the server that call
        // starts.
        User("cd").RoleIds = [3];
    }

    /// <summary>
    /// Last throws when no PZE booking exists, so this is read only after a visit was started.
    /// </summary>
    Booking Visit => _server.Store.Bookings.Last(b => b.Kind == "PZE");

    [Fact]
    public void MissionsBrowseRefreshOpenTheMapAndComeUsesTheSelectedOne()
    {
        LogIn("cd");
        Sees("Mall West (K2000)");
        // Mission 509 for K3000 exists only on the server until the refresh below fetches it.
        _server.Store.Missions.Add(new PlannedMission { ID = 509, UserId = 2, Client = "K3000", Hour = 6, Hours = 1, Menge = 1 });
        Menu("Refresh missions");
        Sees("Clinic North (K3000)");
        // The arrow labels step between the two missions: ">" moves back to the first one and "<"
        // returns to the added one.
        Tap("label >");
        Sees("Mall West (K2000)");
        Tap("label <");
        Sees("Clinic North (K3000)");
        Tap("link Map");
        Sees("~ open: https://www.google.com/maps/search/?api=1&query=Br");
        // The position is set before the tap so the visit is booked on the selected mission, which
        // the assertion checks as (509, "K3000").
        Run("gps 48.2735 16.4110");
        Tap("image start.png");
        Sees("label Clinic North, Brünner Strasse 68");
        Assert.Equal((509, "K3000"), (Visit.MissionId.Value, Visit.Client));
    }

    [Fact]
    public void LeavingTheSiteEndsTheVisitAndGpsOffShowsTheWarning()
    {
        LogIn("cd");
        Run("gps 48.1986 16.3417");
        Tap("image start.png");
        Sees("image end.png");
        Run("gps 48.2100 16.3417");
        // The app ends the visit only after a delay: nothing shows within 3500 ms, but the message
        // appears after 200 ms more, so the threshold lies between 3.5 and 3.7 seconds.
        Assert.DoesNotContain("You left the site", Run("wait 3500"));
        Run("wait 200");
        Sees("You left the site, so your visit was ended.");
        Sees("image start.png");
        // The stored go latitude is the position that was left, 48.21, compared to three decimals.
        Assert.Equal(48.21f, Visit.GoLat, 3);
        Run("answer OK");
        // With location off, the start tap books nothing and adds toolbar item 1 instead, and that
        // item shows the alert.
        Run("gps off");
        Tap("image start.png");
        Sees("menu: 1.warning_gps.png");
        Run("answer OK");
        Run("menu 1");
        Sees("-- alert: Warning\n   Please switch on the location services.");
    }

    [Fact]
    public void ComeSetsTheReminderThatFiresAndGoCancelsIt()
    {
        User("ab").Settings.AllowBDE = false;
        LogIn("ab");
        Tap("image start.png");
        Sees("image end.png");
        // No notification appears within 28 s of waiting, but one does after 29 s, so the reminder
        // fires between 28 and 29 seconds after come.
        Assert.DoesNotContain("notification:", Run("wait 28000"));
        Run("wait 1000");
        Sees("-- notification: BraleTec Alarm: Your visit time is over.\n   Head office");
        Tap("image end.png");
        // Ending the visit leaves no notification on the screen, and the booking then holds a Go
        // time.
        Assert.DoesNotContain("notification:", Sees("image start.png"));
        Assert.NotNull(Visit.Go);
    }

    [Fact]
    public void EvaluationShowsNameBalanceAndTheServersReport()
    {
        LogIn("ab");
        // A four-hour visit today from 8:00 to 12:00, which the report shows as 4.00 hours.
        _server.Store.Bookings.Add(new Booking { Id = 1, Kind = "PZE", UserId = 1, Client = "K1000", Come = DateTime.Today.AddHours(8), Go = DateTime.Today.AddHours(12) });
        Tap("image analyses.png");
        Sees("[Visits] [Hours per day]");
        Run("answer Visits");
        Sees("label Berger Anna +0.50 h");
        Sees("Head office | 08:00 | 12:00 | 4.00");
        Run("back");
        Tap("image analyses.png");
        Sees("[Visits] [Hours per day]");
        _server.Store.MaxReceivedMessageSize = 100; // the server refuses the request: the app asks to confirm
        Run("answer Visits");
        Sees("-- prompt: ");
        // The limit is lifted again before the prompt is answered, and the loading indicator must
        // then go away.
        _server.Store.MaxReceivedMessageSize = long.MaxValue;
        Run("answer seen");
        Sees("-- loading", shown: false);
    }

    [Fact]
    public void AbsenceIsAddedEditedAndDeleted()
    {
        LogIn("ab");
        Menu("Absences");
        Sees("menu: 1.Add");
        Run("menu 1");
        var year = DateTime.Today.Year;
        Sees("picker Reason");
        // No("date") is the first date element and No("date", 1) the second, giving a range from
        // 21 to 23 December.
        Run($"date {No("date")} {year}-12-21");
        Run($"date {No("date", 1)} {year}-12-23");
        Assert.Contains("switch on (disabled)", _phone.Screen);
        Run("pick {picker} Training");
        Run("type {editor} course");
        Tap("image erp_save.png");
        // "(3)" counts the days 21, 22 and 23.
        Sees("label Training (3)");
        var stored = _server.Store.Absences[1].Single();
        // DateTo is stored as 23:59:59 of the last day, so the whole day counts.
        Assert.Equal((new DateTime(year, 12, 21), new DateTime(year, 12, 23, 23, 59, 59), true, "course"), (stored.DateFrom, stored.DateTo, stored.AllDay, stored.Notice));
        Tap($"label 21.12.{year}");
        Sees("image erp_edit.png");
        Tap("image erp_edit.png");
        Run("pick {picker} Sick leave");
        Tap("image erp_save.png");
        Sees("label Sick leave (3)");
        // Picking Sick leave changes the stored reason to ID 2.
        Assert.Equal(2, _server.Store.Absences[1].Single().ReasonID);
        Tap($"label 21.12.{year}");
        Sees("image erp_delete.png");
        Tap("image erp_delete.png");
        Run("answer Yes");
        Sees("menu: 1.Add");
        Sees("21.12.", shown: false);
        Assert.Empty(_server.Store.Absences[1]);
        // After leaving the list, the main page's menu must still open Settings.
        Run("back");
        Menu("Settings");
        Sees("== Settings ==");
    }
}
