/*
 * A currency entry with an ISO code and rounding text, listed in ExpensesHelperLists.Currencies.
 */
namespace GartaRio.Model;

public class Currency
{
    public int Id { get; set; }
    public string? IsoCode { get; set; }
    public string? Rounding { get; set; }
}
