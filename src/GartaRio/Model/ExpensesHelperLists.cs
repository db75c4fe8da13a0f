/*
 * Bundles the lookup lists that an expense form chooses from (clients, commissions, currencies and
 * cars), each starting as an empty list.
 */
namespace GartaRio.Model;

public class ExpensesHelperLists
{
    public List<Client> Clients { get; set; } = new List<Client>();
    public List<Commission> Commissions { get; set; } = new List<Commission>();
    public List<Currency> Currencies { get; set; } = new List<Currency>();
    public List<ExpenseCar> Cars { get; set; } = new List<ExpenseCar>();
}
