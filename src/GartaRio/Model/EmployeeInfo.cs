/*
 * Summarizes one employee's expenses with per-currency totals in three status groups, plus the
 * expense list and defaults such as the default currency and the last car used.
 */
namespace GartaRio.Model;

public class EmployeeInfo
{
    /// <summary>
    /// The lists start empty rather than null, unless a caller assigns null.
    /// </summary>
    public List<CurrencyTotals> WaitingApproval { get; set; } = new List<CurrencyTotals>();
    public List<CurrencyTotals> Approved { get; set; } = new List<CurrencyTotals>();
    public List<CurrencyTotals> Refused { get; set; } = new List<CurrencyTotals>();
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Number { get; set; }
    public bool CanAddExpenses { get; set; }

    public List<Expense> Expenses { get; set; } = new List<Expense>();
    public int DefaultCurrency { get; set; }
    public int LastCarIdUsed { get; set; }

    public string GetIdentifier()
    {
        // Joins the three parts with no separator, and null parts add nothing; for example "Ann",
        // "Lee" and "42" give "AnnLee42".
        return FirstName + LastName + Number;
    }
}

/// <summary>
/// The summed amount for one currency, keyed by its ISO code.
/// </summary>
public class CurrencyTotals
{
    public string? IsoCode { get; set; }
    public decimal Sum { get; set; }
}
