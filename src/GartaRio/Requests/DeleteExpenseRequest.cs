/*
 * Asks to delete one expense by id, with user credentials inherited from RequestBase.
 */
namespace GartaRio.Requests;

public class DeleteExpenseRequest : RequestBase
{
    public int ExpenseId { get; set; }
    public Guid Identifier { get; set; }
}
