extern alias StandIn;
using System.Net;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json;
using StandIn::GartaRio.Model;
using StandIn::GartaRio.Requests;
using StandIn::Server;
using StandIn::ServiceReference1;
using Xunit;

namespace BraleTec.Tests;

public class ServerTests : IAsyncLifetime
{
    const string V = "1.0.100";
    StandInServer _server;
    ServiceClient _soap;
    readonly HttpClient _http = new();

    public async Task InitializeAsync()
    {
        _server = await StandInServer.Start("http://127.0.0.1:0");
        _soap = new ServiceClient(new BasicHttpBinding(), new EndpointAddress(_server.Url + "/Service.svc"));
    }

    public Task DisposeAsync() => _server.App.StopAsync();

    static Login As(string initials, string password) => new()
    {
        AppCode = "demo", CompanyNumber = "100", Initials = initials, PasswordHash = Store.PasswordHash(password, "demo", "100", initials)
    };

    static ActivityV2 At(string client) => new() { Clientnumber = client, RoleType = RoleTypeEnum.Pze };

    Task<HttpResponseMessage> Post(string name, RequestBase request) =>
        _http.PostAsync(_server.Url + "/api/" + name, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));

    async Task<T> Read<T>(string name, RequestBase request) =>
        JsonConvert.DeserializeObject<T>(await (await Post(name, request)).EnsureSuccessStatusCode().Content.ReadAsStringAsync());

    [Fact]
    public async Task LogsInComesGoesAndPostsAnExpense()
    {
        var login = As("ab", "secret1");
        var session = await _soap.LoginAsync(new LoginRequest(login, V, "DE", 0));
        Assert.Equal((0, 1, "K1000"), (session.LoginResult, session._oRoleID, session._oClientNumber));

        var come = await _soap.ComeAsync(new ComeRequest(login, At("K1000"), 1, V));
        Assert.Equal(0, come.ComeResult);
        Assert.StartsWith("Head office", come._oCustomerInfo.GenAdress);
        var go = await _soap.GoAsync(new GoRequest(login, At("K1000"), false, "all done", V));
        Assert.Equal(0, go.GoResult);
        var visit = Assert.Single(_server.Store.Bookings);
        Assert.Equal((come._oPZEID, "K1000"), (visit.Id, visit.Client));
        Assert.NotNull(visit.Go);
        Assert.Equal("all done", _server.Store.EventInfos.Single(e => e.Id == go._oEventInfoID).Text);

        Assert.Equal(HttpStatusCode.OK, (await _http.GetAsync(_server.Url + "/api/Ping")).StatusCode);
        var expense = new InsertExpenseRequest
        {
            UserInitials = "ab", UserPasswordHash = login.PasswordHash, Identifier = Guid.NewGuid(), Date = DateTime.Today.ToString("yyyy-MM-dd"),
            Amount = 12.5m, CurrencyIsoCode = "EUR", AddressId = 1, Receipts = [new ReceiptData { Data = Convert.ToBase64String(new byte[] { 1, 2, 3 }) }]
        };
        var id = await Read<int>("InsertExpense", expense);
        Assert.Equal(id, await Read<int>("InsertExpense", expense));
        var info = await Read<EmployeeInfo>("GetUserExpenses", new GetUserExpensesRequest
        {
            UserInitials = "ab", UserPasswordHash = login.PasswordHash, AppCode = "demo", CompanyNumber = "100",
            StartDate = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), EndDate = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")
        });
        Assert.Equal((id, "Head office"), (Assert.Single(info.Expenses).Id, info.Expenses[0].Client.Name));
        Assert.Equal(12.5m, Assert.Single(info.WaitingApproval).Sum);
        Assert.Equal(new byte[] { 1, 2, 3 }, _server.Store.Expenses[1].Single().Receipts.Single().Data);
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        var login = As("ab", "wrong");
        var reply = await _soap.LoginAsync(new LoginRequest(login, V, "DE", 0));
        Assert.NotEqual(0, reply.LoginResult);
        Assert.False(reply._oAccepted);
        Assert.Equal(22, (await _soap.ComeAsync(new ComeRequest(login, At("K1000"), 1, V))).ComeResult);
        Assert.Empty(_server.Store.Bookings);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Post("GetUserCars", new GetUserCarsRequest { UserInitials = "ab", UserPasswordHash = login.PasswordHash })).StatusCode);
    }

    [Fact]
    public async Task LoginTakesTheRequestedRoleWithItsFeatures()
    {
        var reply = await _soap.LoginAsync(new LoginRequest(As("cd", "secret2"), V, "EN", 3));
        Assert.Equal((3, true, false), (reply._oRoleID, reply._oUserSettings.ErlaubenDropdowns, reply._oUserSettings.AllowScanner));
        Assert.Equal(2, (await _soap.LoginAsync(new LoginRequest(As("cd", "secret2"), V, "EN", 1)))._oRoleID);
    }

    [Fact]
    public async Task ComeWhileOpenIsRecordedAndAsksForAReason()
    {
        var login = As("cd", "secret2");
        await _soap.ComeAsync(new ComeRequest(login, At("K2000"), 2, V));
        var again = await _soap.ComeAsync(new ComeRequest(login, At("K3000"), 2, V));
        Assert.Equal((4, true, again._oPZEID), (again.ComeResult, again._oAccepted, _server.Store.Bookings[1].Id));
        Assert.NotNull(_server.Store.Bookings[0].Go);

        Assert.Equal(21, (await _soap.ReconfimationAsync(new ReconfimationRequest(login, "forgot to check out", V))).ReconfimationResult);
        Assert.Collection(_server.Store.Bookings,
            first => Assert.NotNull(first.Go),
            second => Assert.Equal(("K3000", null, "forgot to check out"), (second.Client, second.Go, second.Confirmation)));
    }
}
