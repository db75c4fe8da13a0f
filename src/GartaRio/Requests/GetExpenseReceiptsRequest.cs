/*
 * Asks for the receipts of one expense, identified by ExpenseId.
 */
namespace GartaRio.Requests;

public class GetExpenseReceiptsRequest : RequestBase
{
    public int ExpenseId { get; set; }
}
