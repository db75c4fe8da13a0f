/*
 * Returns the expense list with one decimal total per status, not the per-currency totals that
 * EmployeeInfo keeps.
 */
using GartaRio.Model;
namespace GartaRio.Requests;

public class GetUserExpensesResponse
{
    public decimal WaitingApproval { get; set; }
    public decimal Approved { get; set; }
    public decimal Refused { get; set; }
    public List<Expense> Expenses { get; set; }
}
