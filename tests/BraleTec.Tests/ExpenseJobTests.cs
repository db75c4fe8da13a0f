/*
 * Drives the expense screens through PhoneJobTest's text commands, such as tap, type, pick, date,
 * camera, answer and net on or off. It checks both the screen text returned by Run and Sees and
 * the expenses held in the server's Store. Test data goes straight into the Store's live lists
 * before logging in, and the asserts read those same lists afterwards.
 */
extern alias StandIn;
using StandIn::GartaRio.Model;
using StandIn::Server;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Expense jobs by use; a receipt is added in the background, so a test sees it before saving.</summary>
public class ExpenseJobTests : PhoneJobTest
{
    /// <summary>
    /// In an interpolated string, {{{Save}}} yields the constant wrapped in one pair of braces,
    /// which is the selector form the commands expect.
    /// </summary>
    const string NewExpense = "button \uf15c", NewTrip = "button \uf1b9", Save = "button \uf00c", Cancel = "button \uf00d";
    readonly string _picture;

    /// <summary>
    /// Each test writes receipt.png into its folder so the camera command has a file to hand over.
    /// </summary>
    public ExpenseJobTests() => File.WriteAllBytes(_picture = Path.Combine(_folder, "receipt.png"),
        Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));

    /// <summary>
    /// Returns the Store's live list for the user, so adding to it seeds data and reading it shows
    /// what the app saved.
    /// </summary>
    List<Expense> Stored(int user = 1) => Store.Of(_server.Store.Expenses, user);

    /// <summary>
    /// Seeds an expense for today of 80 EUR, with the first client, the second commission and one
    /// two-byte receipt. Expense and receipt draw their ids separately from NextId.
    /// </summary>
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
        // With UseExpenses off the Expenses entry is absent. After turning it on and setting the
        // annotation, Start runs the app again and the login must show the annotation.
        _server.Store.Company.UseExpenses = false;
        LogIn();
        Run("menu 1");
        Assert.DoesNotContain("[Expenses]", Sees("-- sheet:"));
        _server.Store.Company.UseExpenses = true;
        User("ab").Settings.Annotation = "Expenses on";
        Start();
        LogIn(sees: "label Expenses on");
        Run("menu 1", "answer Expenses");
        Assert.Matches(@"label Approved\s+\d+\. label 80.00 EUR", Sees("label Hotel"));
        // The arrows move one month back and forth. Picking a date in next month empties the list,
        // and the newly seeded Taxi appears only after the refresh menu item.
        Run("tap {label <}");
        Sees("No expenses in this month.");
        Run("tap {label >}");
        Sees("label Hotel");
        Run($"date {{date }} {DateTime.Today.AddMonths(1):yyyy-MM-dd}");
        Sees("No expenses in this month.");
        Seed("Taxi");
        Run($"date {{date }} {DateTime.Today:yyyy-MM-dd}", "menu 1", "answer Refresh expenses");
        Sees("label Taxi");
    }

    [Fact]
    public void NewExpenseIsSavedWithItsReceiptAndNotWithoutAmount()
    {
        LogIn();
        var first = DateTime.Today.ToString("yyyy-MM-01");
        Run("menu 1", "answer Expenses", $"tap {{{NewExpense}}}", "pick {picker Client} Mall West", "pick {picker Commission} Spring cleaning Mall West",
            $"date {{date }} {first}", "type {label Description+1} Taxi", $"tap {{{Save}}}");
        // Saving without an amount is refused with a notice, and nothing reaches the server.
        Sees("Please enter an amount.");
        Assert.Empty(Stored());
        Run("answer OK", "type {label Currency+1} 12.50", "pick {picker Currency} CHF", $"camera {_picture}", "tap {image button}", "answer Take picture");
        Sees("image (picture)");
        Run($"tap {{{Save}}}");
        Assert.Matches(@"label Taxi\s+\d+\.\s+label K2000 - Mall West", Sees("label Taxi"));
        var e = Assert.Single(Stored());
        // The amount typed as 12.50 is stored with CHF, the chosen first of the month, the client
        // and the single receipt taken by camera.
        Assert.Equal((12.50m, "CHF", first, "Mall West", 1), (e.Amount, e.CurrencyIsoCode, e.Date, e.Client.Name, e.Receipts.Count));
    }

    [Fact]
    public void ChangedExpenseIsSavedWhenLeavingItAsked()
    {
        var e = Seed("Taxi");
        var old = e.Receipts[0].Id;
        LogIn();
        Run("menu 1", "answer Expenses", "tap {item}", "type {label Currency+1} 15", "tap {image (picture)}", "answer Delete receipt",
            $"camera {_picture}", "tap {image button}", "answer Choose from gallery");
        Sees("image (picture)");
        Run("back");
        // Leaving after changing the amount and receipt asks to save. Yes stores 15 and replaces
        // the receipt, so its id differs from the seeded one.
        Sees("The expense was changed. Save it?");
        Run("answer Yes");
        Sees("label 15.00 EUR");
        Assert.Equal(15m, e.Amount);
        Assert.NotEqual(old, Assert.Single(e.Receipts).Id);
    }

    [Fact]
    public void ReceiptOpensZoomed()
    {
        Seed("Taxi");
        LogIn();
        Run("menu 1", "answer Expenses", "tap {item}");
        Sees("label Status:");
        Run("tap {image (picture)}", "answer Zoom receipt");
        Assert.Matches(@"==  ==\s+1\. image \(picture\)\s*$", Sees("==  =="));
    }

    [Fact]
    public void ExpenseIsDeletedAfterConfirming()
    {
        Seed("Taxi");
        LogIn();
        Run("menu 1", "answer Expenses", "tap {image (picture)}");
        Sees("Delete this expense?");
        // Tapping the picture on a list item asks to delete; No keeps the expense and Yes removes
        // it from the server.
        Assert.Contains("label Taxi", Run("answer No"));
        Run("tap {image (picture)}", "answer Yes");
        Sees("No expenses in this month.");
        Assert.Empty(Stored());
    }

    [Fact]
    public void KmTripAddsTheFirstCarAndSavesTheDistance()
    {
        LogIn("cd");
        Run("menu 1", "answer Expenses", $"tap {{{NewTrip}}}");
        // User cd has no car in the Store yet, so a first trip opens the new-car form, and the
        // saved car is then selected.
        Sees("label New car");
        Run("pick {picker Manufacturer} Volkswagen", "type {label Model+1} Golf", "type {label Registration number+1} W-777B", $"tap {{{Save}}}");
        Sees("picker Car: Volkswagen Golf");
        var car = _server.Store.ExpenseLists.Cars.Single(c => c.EmployeeId == 2);
        Assert.Equal("W-777B", car.Registration);
        Run("pick {picker Client} Head office", "pick {picker Commission} Service contract Clinic North", "type {label Km+1} 1000", "type {entry []} 900");
        Run($"tap {{{Save}}}");
        // An end of 900 below a start of 1000 is refused. After the notice, changing the end to
        // 1080 fills the distance entry with 1080 − 1000 = 80.
        Sees("The end kilometres must be greater than the start kilometres.");
        Assert.Contains("entry [80]", Run("answer OK", "type {entry [900]} 1080"));
        Run($"tap {{{Save}}}");
        Sees("label 80 km");
        var e = Assert.Single(Stored(2));
        Assert.Equal((car.Id, 1000, 1080, 80), (e.CarId, e.CarStartKm, e.CarEndKm, e.CarKms));
    }

    /// <summary>Lists read offline are read again online; an offline delete and a new expense saved twice upload as one each.</summary>
    [Fact]
    public void OfflineExpenseIsKeptAndUploadedWhenTheNetworkReturns()
    {
        Seed("Hotel");
        LogIn();
        Run("menu 1", "answer Expenses", "net off", $"tap {{{NewExpense}}}");
        // Offline the client picker is empty because no lists were loaded; online it offers both
        // clients.
        Sees("picker Client: - {}");
        Run($"tap {{{Cancel}}}", "net on", $"tap {{{NewExpense}}}");
        Sees("picker Client: - {Head office | Mall West}");
        // The delete of Hotel made offline hides it here, while the server still holds it until
        // the network returns.
        Run($"tap {{{Cancel}}}", "net off", "tap {image (picture)}", "answer Yes");
        Sees("No expenses in this month.");
        Run($"tap {{{NewExpense}}}", "pick {picker Client} Mall West",
            "pick {picker Commission} Spring cleaning Mall West", "type {label Currency+1} 7.20", "type {label Description+1} Parking", $"camera {_picture}",
            "tap {image button}", "answer Take picture");
        Sees("image (picture)");
        Run($"tap {{{Save}}}");
        Assert.Contains("menu: 1.warning_internet", Sees("label Parking"));
        Menu("Upload offline expenses");
        // Uploading while still offline fails with a notice, and the expense stays editable with
        // status Offline.
        Sees("The expenses could not be uploaded.");
        Run("answer OK");
        Run($"tap {No("item")}");
        Sees("label Status: Offline");
        Sees("image (picture)");
        Run("type {label Currency+1} 7.80", $"tap {{{Save}}}");
        Sees("label 7.80 EUR");
        Assert.Equal("Hotel", Assert.Single(Stored()).Description);
        // Back online, the queued delete and the twice-saved Parking are uploaded: Hotel is gone,
        // and one Parking with 7.80 and one receipt is stored.
        Run("net on");
        var online = Sees("label Provisional");
        Assert.Matches(@"label Provisional\s+\d+\. label 7.80 EUR", online);
        Assert.DoesNotContain("label Hotel", online);
        var e = Assert.Single(Stored());
        Assert.Equal(("Parking", 7.80m, 1), (e.Description, e.Amount, e.Receipts.Count));
    }

    [Fact]
    public void TemplateFillsANewExpenseUntilCleared()
    {
        LogIn();
        Run("menu 1", "answer Expenses", $"tap {{{NewExpense}}}", "pick {picker Client} Head office", "pick {picker Commission} Service contract Clinic North",
            "type {label Currency+1} 3.50", "type {label Description+1} Coffee", "tap {button F1}");
        // F1 without a template offers to save the current expense as one; after Clear template F1
        // it asks again.
        Sees("Save this expense as a template?");
        Run("answer Yes", $"tap {{{Cancel}}}", $"tap {{{NewExpense}}}");
        Sees("picker Client: - {Head office");
        var filled = Run("tap {button F1}");
        Assert.Contains("picker Commission: Service contract Clinic North", filled);
        Assert.Contains("entry [Coffee]", filled);
        Run("menu 1", "answer Clear template F1", "tap {button F1}");
        Sees("Save this expense as a template?");
    }
}
