/*
 * Tests the expense rules below the UI by calling Actions, ExpensesService and the view models
 * against a StandInServer started for each test. InitializeAsync must run first. It points the
 * service URI at the server, installs the doubles and a Device with a fresh offline database, sets
 * the login for ab, clears cached lists and hands Actions the switchable Network. The Network flag
 * decides whether calls reach the server or go into the offline queue. Parallel runs are disabled
 * for the whole assembly, since App, Parameters and SessionObject are shared statics.
 */
extern alias StandIn;
using BraleTec.Control;
using BraleTec.RestService;
using BraleTec.Services;
using BraleTec.ViewModels;
using GartaRio.Model;
using StandIn::Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraleTec.Tests;

/// <summary>The expense rules through Actions against the stand-in server, online and offline.</summary>
public class ExpensesTests : IAsyncLifetime
{
    StandInServer _server;
    readonly Network _network = new();
    readonly TestNotifier _notifier = new();
    readonly TestSettings _settings = new();

    class Network : IConnectivityService
    {
        public bool Online = true;
        public bool HasInternet() => Online;
    }

    class Device : IDeviceSystem
    {
        /// <summary>
        /// A new file name per Device, and so per test, keeps queued offline requests from carrying
        /// over between tests.
        /// </summary>
        readonly string _db = Path.Combine(Path.GetTempPath(), "expenses-" + Guid.NewGuid() + ".db");
        public string GetDBPath() => _db;
        public string GetDeviceID() => "test";
        public string GetDeviceName() => "test";
        public void StartAlarm(int minutes, string message) { }
        public Task StartAlarmAsync(int minutes, string message) => Task.CompletedTask;
        public void StopAlarm() { }
        public void WakeStart() { }
        public void WakeStop() { }
        public bool CheckCameraPermission() => true;
        public bool CheckStoragePermission() => true;
        public bool CheckWriteExternalStoragePermission() => true;
        /// <summary>
        /// Hosts are returned unchanged, so the loopback address is used as given.
        /// </summary>
        public string DnsResolve(string hostName) => hostName;
        public Task<string> SaveStreamToFile(Stream stream) => throw new NotSupportedException();
        public bool DeleteFile(string Filename) => false;
        public string GetTimeZoneID() => TimeZoneInfo.Local.Id;
    }

    public async Task InitializeAsync()
    {
        _server = await StandInServer.Start("http://127.0.0.1:0");
        Parameters.Instance.WebServiceUri = _server.Url + "/";
        App.UserSettings = _settings;
        App.Notifier = _notifier;
        App.DeviceSystem = new Device();
        OfflineDataController.InitializeOfflineDb();
        SessionObject.Instance.WSLogin = new ServiceReference1.Login
        {
            AppCode = "demo", CompanyNumber = "100", Initials = "ab", PasswordHash = Store.PasswordHash("secret1", "demo", "100", "ab")
        };
        ExpensesService.ClearExpensesLists();
        Actions.Init(_network);
    }

    public Task DisposeAsync() => _server.App.StopAsync();

    /// <summary>
    /// Rebuilt on each read as new objects holding only id, description and kilometres, so a list
    /// already taken doesn't follow later server changes.
    /// </summary>
    List<Expense> OnServer => Store.Of(_server.Store.Expenses, 1).Select(e => new Expense { Id = e.Id, Description = e.Description, CarKms = e.CarKms }).ToList();

    /// <summary>
    /// Builds an unsaved expense for today unless a date is given, 10 EUR by default, with client 1
    /// and commission 2.
    /// </summary>
    static ExpenseViewModel NewExpense(string description, DateTime? date = null, decimal amount = 10) => new(new Expense
    {
        ExpenseType = ExpenseTypes.Expense, Date = ExpensesService.FormatDate(date ?? DateTime.Today), Description = description,
        Amount = amount, CurrencyIsoCode = "EUR", Client = new Client { Id = 1 }, Commission = new Commission { Id = 2, AddressId = 1 }
    });

    /// <summary>
    /// Both bytes equal b, so receipts can be told apart by their data.
    /// </summary>
    static Receipt Picture(byte b) => new() { Data = new[] { b, b }, Date = ExpensesService.FormatDate(DateTime.Today) };

    [Fact]
    public async Task OfflineInsertsAreQueuedAndUploadedInOrder()
    {
        _network.Online = false;
        var first = NewExpense("taxi");
        await first.Save(new[] { Picture(1) });
        await NewExpense("hotel").Save();

        Assert.Equal(ExpenseStatus.Offline, first.Expense.Status);
        // Offline saves are queued as requests in save order instead of being sent.
        Assert.Equal(new[] { "InsertExpense", "InsertExpense" }, OfflineDataController.GetExpenseRequests().Select(r => r.Name));
        Assert.Empty(OnServer);

        _network.Online = true;
        Assert.True(await Actions.UploadOfflineRecords());
        Assert.False(OfflineDataController.HasOfflineExpenseRequests());
        // The upload sends them in that order, so taxi gets the lower id, and the queue is empty
        // afterwards.
        Assert.Equal(new[] { "taxi", "hotel" }, OnServer.OrderBy(e => e.Id).Select(e => e.Description));
        Assert.True(_server.Store.Expenses[1].Single(e => e.Description == "taxi").HasReceipt);
    }

    [Fact]
    public async Task AnOfflineUpdateAndDeleteAreUploaded()
    {
        var expense = NewExpense("taxi");
        // Online, the save returns the server id and leaves the expense Waiting.
        var id = await expense.Save();
        Assert.True(id > 0);
        Assert.Equal(ExpenseStatus.Waiting, expense.Expense.Status);

        var saved = (await ExpensesService.LoadUserExpenses(DateTime.Today, DateTime.Today.AddDays(1))).Expenses.Single();
        saved.Description = "taxi to the airport";
        _network.Online = false;
        await new ExpenseViewModel(saved).Save();
        // The offline update is queued, and the server keeps the old description until the upload.
        Assert.Equal("taxi", OnServer.Single().Description);

        _network.Online = true;
        Assert.True(await Actions.UploadOfflineRecords());
        Assert.Equal("taxi to the airport", OnServer.Single().Description);

        _network.Online = false;
        await Actions.DeleteExpense(saved.Id, saved.ExpenseGuid);
        await Actions.DeleteExpense(4711, Guid.NewGuid().ToString()); // not on the server: answered false
        _network.Online = true;
        // The upload still reports success with the unknown id in the queue, and the queue ends
        // empty.
        Assert.True(await Actions.UploadOfflineRecords());
        Assert.Empty(OnServer);
        Assert.False(OfflineDataController.HasOfflineExpenseRequests());
    }

    [Fact]
    public async Task ReceiptsAreCachedPerExpense()
    {
        var taxi = NewExpense("taxi");
        await taxi.Save(new[] { Picture(1) });
        var hotel = NewExpense("hotel");
        await hotel.Save(new[] { Picture(2), Picture(3) });
        var expenses = (await ExpensesService.LoadUserExpenses(DateTime.Today, DateTime.Today.AddDays(1))).Expenses;
        var details = expenses.ToDictionary(e => e.Description, e => new ExpenseDetailViewModel(new ExpenseViewModel(e), 1));
        // These first reads, done online, fill a receipt cache for each expense. The offline reads
        // below are answered from it, and an expense never read gives an empty list.
        foreach (var d in details.Values) await d.GetReceipts();

        _network.Online = false;
        Assert.Equal(new byte[] { 1, 1 }, Assert.Single(await details["taxi"].GetReceipts()).Data);
        Assert.Equal(2, (await details["hotel"].GetReceipts()).Count);
        Assert.Empty(await Actions.GetExpenseReceipts(new GartaRio.Requests.GetExpenseReceiptsRequest { ExpenseId = 4711 }));
    }

    [Fact]
    public async Task KmsGiveTheTotalAndOnlyValidTripsAreSaved()
    {
        _network.Online = false;
        Assert.True(await ExpensesService.LoadHelperLists());
        _network.Online = true;
        Assert.True(await ExpensesService.LoadHelperLists());
        var trip = new ExpenseViewModel(new Expense { ExpenseType = ExpenseTypes.ExpenseKm, Date = ExpensesService.FormatDate(DateTime.Today) });
        var vm = new ExpenseKmsDetailViewModel(trip, 1);
        Assert.Equal("W-12345A", vm.SelectedCar.Registration);

        // With a start of 1000 alone the block is valid. An end of 1080 derives 80 km, an end of
        // 900 is invalid, and a non-numeric distance with no end is invalid.
        vm.StartKmsString = "1000";
        Assert.True(vm.KmsBlockIsValid);
        vm.EndKmsString = "1080";
        Assert.Equal(("80", true), (vm.KmsString, vm.KmsBlockIsValid));
        vm.EndKmsString = "900";
        Assert.False(vm.KmsBlockIsValid);
        vm.KmsString = "x";
        vm.EndKmsString = "";
        Assert.False(vm.KmsBlockIsValid);

        vm.SelectedClient = vm.Clients.Single(c => c.Id == 1);
        vm.SelectedCommission = vm.Commissions.Single();
        // A distance of 25 with an end of 990 doesn't match the start of 1000, so saving only
        // shows the invalid-kilometres notice and stores nothing. An end of 1025 = 1000 + 25 is
        // valid.
        vm.KmsString = "25";
        vm.EndKmsString = "990";
        await vm.SaveExpense();
        Assert.Equal(App.GetString("Message_ExpensesKmsDetailKmsInvalid"), string.Join(";", _notifier.Shown.Select(x => x.Message)));
        Assert.Empty(OnServer);

        vm.EndKmsString = "1025";
        Assert.True(vm.KmsBlockIsValid);
        // A current application with a window and a pushed page lets the save navigate back
        // afterwards.
        var app = new Application { MainPage = new NavigationPage(new ContentPage()) };
        Application.Current = app;
        ((IApplication)app).CreateWindow(null);
        await NavigationService.Push(new ContentPage());
        await vm.SaveExpense();
        Assert.Equal(25, OnServer.Single().CarKms);
        Assert.True(NavigationService.GoingBack);
    }

    [Fact]
    public async Task APageOfExpensesIsCutFromTheListInDateOrder()
    {
        // Saved on days +3, +1 and +2. With arguments 1 and 2, the service returns the second and
        // third in date order: day 2 and day 3.
        foreach (var day in new[] { 3, 1, 2 }) await NewExpense("day " + day, DateTime.Today.AddDays(day)).Save();
        var login = SessionObject.Instance.WSLogin;
        var page = await new BraleTec.Services.ExpenseService(null).GetExpensesAsync(login.Initials, login.PasswordHash, CancellationToken.None, 1, 2);
        Assert.Equal(new[] { "day 2", "day 3" }, page.Select(e => e.Description));
    }

    [Fact]
    public async Task TheListShowsTheChosenMonth()
    {
        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 15);
        await NewExpense("this month", month, 12.5m).Save();
        await NewExpense("next month", month.AddMonths(1)).Save();

        // From the 15th, 14 days back is the 1st, and 17 days forward passes the month's end but
        // stays before next month's 15th. So only the first expense loads, and its 12.50 appears
        // as the waiting total.
        var vm = new ExpensesListViewModel(await ExpensesService.LoadUserExpenses(month.AddDays(-14), month.AddDays(17)));
        Assert.Equal("this month", vm.Expenses.Single().Expense.Description);
        Assert.Equal($"{12.5m:N2} EUR", vm.WaitingApproval);

        await vm.ChangeMonth(1);
        Assert.Equal("next month", vm.Expenses.Single().Expense.Description);
        // Two months back there are no expenses, so the message shows and the waiting total is
        // empty.
        await vm.ChangeMonth(-2);
        Assert.True(vm.ShowNoExpensesMessage);
        Assert.Equal("", vm.WaitingApproval);

        // A wrong hash makes the load fail: the list is emptied, a loading-failed notice is shown
        // and IsLoading is cleared.
        SessionObject.Instance.WSLogin.PasswordHash = "wrong";
        await vm.ChangeMonth(1);
        Assert.Empty(vm.Expenses);
        Assert.Equal((App.GetString("Message_ExpensesFailedLoading"), ""), (_notifier.Shown.Last().Message, Parameters.Instance.IsLoading));
    }
}
