/*
 * Runs the expense REST calls inside Call, which turns any exception, cancellation included, into
 * a failed ServiceResult carrying the message instead of throwing. Creation maps the expense and
 * credentials onto an insert request; listing adds the session's app code and company number;
 * reading one expense fetches the whole list and searches it.
 */
using BraleTec.Helpers;
using GartaRio.Model;
using GartaRio.Requests;
using Newtonsoft.Json;

namespace GartaRio.Services;

/// <summary>
/// Outcome of a call: Value when IsSuccess, otherwise the ErrorMessage.
/// </summary>
public class ServiceResult<T>
{
    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; }
    public T Value { get; set; }
}

/// <summary>
/// Expense calls on the expenses REST service for a user given by login (initials) and token
/// (password hash).
/// </summary>
public static class ExpenseService
{
    public static Task<ServiceResult<Expense>> CreateExpenseAsync(Expense expense, string login, string token, CancellationToken cancellationToken) =>
        Call(async () =>
        {
            // A missing commission or client is sent as id 0, and each call draws a new Guid for
            // Identifier.
            var request = new InsertExpenseRequest
            {
                UserInitials = login, UserPasswordHash = token, Identifier = Guid.NewGuid(),
                CommissionId = expense.Commission?.Id ?? 0, AddressId = expense.Client?.Id ?? 0, Date = expense.Date,
                Description = expense.Description, Status = expense.Status, Amount = expense.Amount,
                CurrencyIsoCode = expense.CurrencyIsoCode, ReimbursementToEmployee = expense.ReimbursementToEmployee,
                ExpenseType = expense.ExpenseType, CarId = expense.CarId, CarStartKm = expense.CarStartKm,
                CarEndKm = expense.CarEndKm, CarKms = expense.CarKms
            };
            // WaitAsync stops the wait on cancellation but not the post itself, which may still
            // complete.
            var id = await RestServiceHelper.PostAsync<int>("InsertExpense", JsonConvert.SerializeObject(request)).WaitAsync(cancellationToken);
            // A zero or negative id becomes a failed result and leaves the expense unchanged;
            // otherwise it is updated in place and returned.
            if (id <= 0) throw new InvalidOperationException("InsertExpense returned " + id);
            expense.Id = id;
            expense.ExpenseGuid = request.Identifier.ToString();
            return expense;
        });

    public static async Task<ServiceResult<Expense>> GetExpenseAsync(string id, string login, string token, CancellationToken cancellationToken)
    {
        var list = await GetListExpensesAsync(login, token, cancellationToken);
        // Ids compare as text, so "42" matches Id 42 but "042" does not.
        var expense = list.Value?.FirstOrDefault(e => e.Id.ToString() == id);
        // Only a successful list without a match becomes a not-found error; a failed list passes
        // its error on with a null Value.
        return list.IsSuccess && expense == null
            ? new ServiceResult<Expense> { ErrorMessage = "Expense " + id + " not found" }
            : new ServiceResult<Expense> { IsSuccess = list.IsSuccess, ErrorMessage = list.ErrorMessage, Value = expense };
    }

    public static Task<ServiceResult<List<Expense>>> GetListExpensesAsync(string login, string token, CancellationToken cancellationToken) =>
        Call(async () =>
        {
            // A null WSLogin sends null AppCode and CompanyNumber rather than failing.
            var session = BraleTec.SessionObject.Instance.WSLogin;
            var request = new GetUserExpensesRequest
            {
                UserInitials = login, UserPasswordHash = token, AppCode = session?.AppCode, CompanyNumber = session?.CompanyNumber
            };
            var info = await RestServiceHelper.PostAsync<EmployeeInfo>("GetUserExpenses", JsonConvert.SerializeObject(request)).WaitAsync(cancellationToken);
            return info.Expenses;
        });

    private static async Task<ServiceResult<T>> Call<T>(Func<Task<T>> call)
    {
        try
        {
            return new ServiceResult<T> { IsSuccess = true, Value = await call() };
        }
        catch (Exception ex)
        {
            return new ServiceResult<T> { ErrorMessage = ex.Message };
        }
    }
}
