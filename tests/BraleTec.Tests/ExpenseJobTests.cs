extern alias StandIn;
using System.Text.RegularExpressions;
using StandIn::GartaRio.Model;
using StandIn::Server;
using StandInPhone;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Expense jobs by use: the stand-in phone on a fresh storage folder, the stand-in server in-process.</summary>
public class ExpenseJobTests : IAsyncLifetime
{
    const string NewExpense = "button \uf15c", NewTrip = "button \uf1b9", Save = "button \uf00c", Cancel = "button \uf00d";
    StandInServer _server;
    Phone _p;
    readonly string _picture = Path.Combine(Directory.CreateTempSubdirectory("expjobs").FullName, "receipt.png");

    public async Task InitializeAsync()
    {
        _server = await StandInServer.Start("http://127.0.0.1:0");
        File.WriteAllBytes(_picture, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
    }

    public Task DisposeAsync()
    {
        _p?.Stop();
        return _server.App.StopAsync();
    }

    List<Expense> Stored(int user = 1) => Store.Of(_server.Store.Expenses, user);

    /// <summary>Starts the app (ending the one before), logs the user in unless the app does so itself, and opens the main page's menu.</summary>
    string LogIn(string initials = "ab", string password = "secret1")
    {
        _p?.Stop();
        _p = Phone.Start(Path.GetDirectoryName(_picture), _server.Url + "/");
        var entries = Regex.Matches(_p.Screen, @"(\d+)\. entry ").Select(m => m.Groups[1].Value).ToList();
        foreach (var (entry, text) in entries.Zip(new[] { "demo", "100", initials, password })) _p.Run($"type {entry} {text}");
        return Run(entries.Count > 0 ? "menu 1" : "show", "menu 1");
    }

    /// <summary>Runs the commands; "{text}" or "{text+n}" stands for the number of the first element on screen whose line holds the text (plus n).</summary>
    string Run(params string[] commands)
    {
        foreach (var c in commands)
            _p.Run(Regex.Replace(c, @"\{(.+?)(?:\+(\d))?\}", m =>
                (int.Parse(Regex.Match(_p.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(m.Groups[1].Value)).Groups[1].Value) + (m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0)).ToString()));
        return _p.Screen;
    }

    Expense Seed(string description, ExpenseStatus status = ExpenseStatus.Waiting)
    {
        var lists = _server.Store.ExpenseLists;
        var e = new Expense
        {
            Id = _server.Store.NextId(), ExpenseGuid = Guid.NewGuid().ToString(), Date = DateTime.Today.ToString("yyyy-MM-dd"), ExpenseType = "Spesen",
            Description = description, Amount = 80, CurrencyIsoCode = "EUR", Status = status, Client = lists.Clients[0], Commission = lists.Commissions[1], HasReceipt = true
        };
        e.Receipts = new() { new Receipt { Id = _server.Store.NextId(), ExpenseId = e.Id, Data = new byte[] { 1, 2 }, Date = e.Date } };
        Stored().Add(e);
        return e;
    }

    [Fact]
    public void ListIsOfferedWhenTheCompanyUsesExpensesAndShowsTheChosenMonth()
    {
        Seed("Hotel", ExpenseStatus.Approved);
        _server.Store.Company.UseExpenses = false;
        Assert.DoesNotContain("[Expenses]", LogIn());
        _server.Store.Company.UseExpenses = true;
        LogIn();
        var month = Run("answer Expenses");
        Assert.Contains("label Hotel", month);
        Assert.Matches(@"label Approved\s+\d+\. label 80.00 EUR", month);
        Assert.Contains("No expenses in this month.", Run("tap {label <}"));
        Assert.Contains("label Hotel", Run("tap {label >}"));
        Assert.Contains("No expenses in this month.", Run($"date {{date }} {DateTime.Today.AddMonths(1):yyyy-MM-dd}"));
        Seed("Taxi");
        Run($"date {{date }} {DateTime.Today:yyyy-MM-dd}", "menu 1");
        Assert.Contains("label Taxi", Run("answer Refresh expenses"));
    }

    [Fact]
    public void NewExpenseIsSavedWithItsReceiptAndNotWithoutAmount()
    {
        LogIn();
        var first = DateTime.Today.ToString("yyyy-MM-01");
        Run("answer Expenses", $"tap {{{NewExpense}}}", "pick {picker Client} Mall West", "pick {picker Commission} Spring cleaning Mall West",
            $"date {{date }} {first}", "type {label Description+1} Taxi");
        Assert.Contains("Please enter an amount.", Run($"tap {{{Save}}}"));
        Assert.Empty(Stored());
        var list = Run("answer OK", "type {label Currency+1} 12.50", "pick {picker Currency} CHF", $"camera {_picture}", "tap {image button}",
            "answer Take picture", $"tap {{{Save}}}");
        Assert.Matches(@"label Taxi\s+\d+\.\s+label K2000 - Mall West", list);
        var e = Assert.Single(Stored());
        Assert.Equal((12.50m, "CHF", first, "Mall West", 1), (e.Amount, e.CurrencyIsoCode, e.Date, e.Client.Name, e.Receipts.Count));
    }

    [Fact]
    public void ChangedExpenseIsSavedWhenLeavingItAsked()
    {
        var e = Seed("Taxi");
        var old = e.Receipts[0].Id;
        LogIn();
        var leaving = Run("answer Expenses", "tap {item}", "type {label Currency+1} 15", "tap {image (picture)}", "answer Delete receipt",
            $"camera {_picture}", "tap {image button}", "answer Choose from gallery", "back");
        Assert.Contains("The expense was changed. Save it?", leaving);
        Assert.Contains("label 15.00 EUR", Run("answer Yes"));
        Assert.Equal(15m, e.Amount);
        Assert.NotEqual(old, Assert.Single(e.Receipts).Id);
    }

    [Fact]
    public void ReceiptOpensZoomed()
    {
        Seed("Taxi");
        LogIn();
        Assert.Matches(@"==  ==\s+1\. image \(picture\)\s*$", Run("answer Expenses", "tap {item}", "tap {image (picture)}", "answer Zoom receipt"));
    }

    [Fact]
    public void ExpenseIsDeletedAfterConfirming()
    {
        Seed("Taxi");
        LogIn();
        Assert.Contains("Delete this expense?", Run("answer Expenses", "tap {image (picture)}"));
        Assert.Contains("label Taxi", Run("answer No"));
        Assert.Contains("No expenses in this month.", Run("tap {image (picture)}", "answer Yes"));
        Assert.Empty(Stored());
    }

    [Fact]
    public void KmTripAddsTheFirstCarAndSavesTheDistance()
    {
        LogIn("cd", "secret2");
        Assert.Contains("label New car", Run("answer Expenses", $"tap {{{NewTrip}}}"));
        var trip = Run("pick {picker Manufacturer} Volkswagen", "type {label Model+1} Golf", "type {label Registration number+1} W-777B", $"tap {{{Save}}}");
        Assert.Contains("picker Car: Volkswagen Golf", trip);
        var car = _server.Store.ExpenseLists.Cars.Single(c => c.EmployeeId == 2);
        Assert.Equal("W-777B", car.Registration);
        Run("pick {picker Client} Head office", "pick {picker Commission} Service contract Clinic North", "type {label Km+1} 1000", "type {entry []} 900");
        Assert.Contains("The end kilometres must be greater than the start kilometres.", Run($"tap {{{Save}}}"));
        Assert.Contains("entry [80]", Run("answer OK", "type {entry [900]} 1080"));
        Assert.Contains("label 80 km", Run($"tap {{{Save}}}"));
        var e = Assert.Single(Stored(2));
        Assert.Equal((car.Id, 1000, 1080, 80), (e.CarId, e.CarStartKm, e.CarEndKm, e.CarKms));
    }

    [Fact]
    public void OfflineExpenseIsKeptAndUploadedWhenTheNetworkReturns()
    {
        LogIn();
        var offline = Run("answer Expenses", $"tap {{{NewExpense}}}", "net off", "pick {picker Client} Mall West", "pick {picker Commission} Spring cleaning Mall West",
            "type {label Currency+1} 7.20", "type {label Description+1} Parking", $"camera {_picture}", "tap {image button}", "answer Take picture", $"tap {{{Save}}}");
        Assert.Contains("menu: 1.warning_internet", offline);
        Assert.Contains("label Status: Offline", Run("tap {item}"));
        Assert.Empty(Stored());
        var online = Run("back", "net on");
        Assert.Matches(@"label Provisional\s+\d+\. label 7.20 EUR", online);
        Assert.Contains("label Parking", online);
        Assert.Equal("Parking", Assert.Single(Stored()).Description);
    }

    [Fact]
    public void TemplateFillsANewExpenseUntilCleared()
    {
        LogIn();
        var asked = Run("answer Expenses", $"tap {{{NewExpense}}}", "pick {picker Client} Head office", "pick {picker Commission} Service contract Clinic North",
            "type {label Currency+1} 3.50", "type {label Description+1} Coffee", "tap {button F1}");
        Assert.Contains("Save this expense as a template?", asked);
        var filled = Run("answer Yes", $"tap {{{Cancel}}}", $"tap {{{NewExpense}}}", "tap {button F1}");
        Assert.Contains("picker Commission: Service contract Clinic North", filled);
        Assert.Contains("entry [Coffee]", filled);
        Assert.Contains("Save this expense as a template?", Run("menu 1", "answer Clear template F1", "tap {button F1}"));
    }
}
