// Stand-in for the expenses REST service (POST api/<method name>): one public method per call, taking the
// request and the user its initials and password hash name; JSON in and out as Newtonsoft writes it.
using System.Globalization;
using GartaRio.Model;
using GartaRio.Requests;

namespace Server;

public record CompanyInfo(string Name, bool UseExpenses);

public class ExpenseService(Store store)
{
    public CompanyInfo GetCompanySettings(GetCompanySettingsRequest r, User u) => new(store.Company.Name, store.Company.UseExpenses);

    public ExpensesHelperLists GetExpensesHelperLists(GetExpensesHelperListsRequest r, User u) => new()
    {
        Clients = store.ExpenseLists.Clients, Commissions = store.ExpenseLists.Commissions, Currencies = store.ExpenseLists.Currencies, Cars = GetUserCars(null, u)
    };

    public List<ExpenseCar> GetUserCars(GetUserCarsRequest r, User u) => store.ExpenseLists.Cars.Where(c => c.EmployeeId == u.Id).ToList();

    static DateTime? Day(string s) => DateTime.TryParse(s, CultureInfo.InvariantCulture, out var d) ? d.Date : null;

    /// <summary>The user's expenses from StartDate up to (not including) EndDate, as the app asks for a month, with their totals per state and currency (car trips have none).</summary>
    public EmployeeInfo GetUserExpenses(GetUserExpensesRequest r, User u)
    {
        var all = Store.Of(store.Expenses, u.Id);
        var list = all.Where(e => Day(e.Date) >= (Day(r.StartDate) ?? DateTime.MinValue) && Day(e.Date) < (Day(r.EndDate) ?? DateTime.MaxValue)).ToList();
        List<CurrencyTotals> Totals(ExpenseStatus s) => list.Where(e => e.Status == s && e.CurrencyIsoCode != null).GroupBy(e => e.CurrencyIsoCode)
            .Select(g => new CurrencyTotals { IsoCode = g.Key, Sum = g.Sum(e => e.Amount) }).ToList();
        return new EmployeeInfo
        {
            FirstName = u.FirstName, LastName = u.LastName, Number = u.Number, CanAddExpenses = u.CanAddExpenses && store.Company.UseExpenses,
            Expenses = list, DefaultCurrency = u.DefaultCurrency, LastCarIdUsed = all.LastOrDefault(e => e.CarId > 0)?.CarId ?? 0,
            WaitingApproval = Totals(ExpenseStatus.Waiting), Approved = Totals(ExpenseStatus.Approved), Refused = Totals(ExpenseStatus.Refused)
        };
    }

    Expense Find(User u, int id) => Store.Of(store.Expenses, u.Id).FirstOrDefault(e => e.Id == id);

    public List<Receipt> GetExpenseReceipts(GetExpenseReceiptsRequest r, User u) => Find(u, r.ExpenseId)?.Receipts ?? new();

    /// <summary>A repeated Identifier answers the id stored the first time.</summary>
    public int InsertExpense(InsertExpenseRequest r, User u)
    {
        var list = Store.Of(store.Expenses, u.Id);
        if (list.FirstOrDefault(e => e.ExpenseGuid == r.Identifier.ToString()) is { } same) return same.Id;
        var e = new Expense { Id = store.NextId(), ExpenseGuid = r.Identifier.ToString(), Receipts = new() };
        list.Add(Fill(e, r));
        return e.Id;
    }

    public int UpdateExpense(UpdateExpenseRequest r, User u)
    {
        var e = Find(u, r.ExpenseId);
        if (e == null) return 0;
        e.Receipts.RemoveAll(x => r.ReceiptsToBeDeleted?.Contains(x.Id) == true);
        return Fill(e, r).Id;
    }

    /// <summary>Takes the request's fields; a new expense waits for approval unless sent as a draft.</summary>
    Expense Fill(Expense e, InsertExpenseRequest r)
    {
        e.Date = r.Date; e.Description = r.Description; e.Amount = r.Amount; e.CurrencyIsoCode = r.CurrencyIsoCode;
        e.ExpenseType = r.ExpenseType; e.ReimbursementToEmployee = r.ReimbursementToEmployee;
        e.Client = store.ExpenseLists.Clients.FirstOrDefault(c => c.Id == r.AddressId);
        e.Commission = store.ExpenseLists.Commissions.FirstOrDefault(c => c.Id == r.CommissionId);
        e.CarId = r.CarId; e.CarStartKm = r.CarStartKm; e.CarEndKm = r.CarEndKm; e.CarKms = r.CarKms;
        e.Status = r.Status == ExpenseStatus.Draft ? ExpenseStatus.Draft : ExpenseStatus.Waiting;
        foreach (var d in (r.Receipts ?? new()).Where(d => e.Receipts.All(x => x.Id != d.Id)))
            e.Receipts.Add(new Receipt { Id = store.NextId(), ExpenseId = e.Id, Data = Convert.FromBase64String(d.Data ?? ""), Date = d.Date });
        e.HasReceipt = e.Receipts.Count > 0;
        return e;
    }

    public bool DeleteExpense(DeleteExpenseRequest r, User u) =>
        Store.Of(store.Expenses, u.Id).RemoveAll(e => e.Id == r.ExpenseId || e.ExpenseGuid == r.Identifier.ToString()) > 0;

    public int InsertCar(InsertCarRequest r, User u)
    {
        var car = store.ExpenseLists.Cars.FirstOrDefault(c => c.EmployeeId == u.Id && c.CarGuid == r.Identifier.ToString());
        if (car == null)
            store.ExpenseLists.Cars.Add(car = new ExpenseCar
            {
                Id = store.NextId(), EmployeeId = u.Id, CarGuid = r.Identifier.ToString(), Status = ExpenseStatus.Waiting,
                Registration = r.Registration, Description = r.Description
            });
        return car.Id;
    }
}
