/*
 * Reuses every insert field and adds the id of the expense to change and the ids of receipts to
 * remove.
 */
namespace GartaRio.Requests;

public class UpdateExpenseRequest : InsertExpenseRequest
{
    public int ExpenseId { get; set; }
    public List<int>? ReceiptsToBeDeleted { get; set; }
}
