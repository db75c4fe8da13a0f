/*
 * Receipt content held as raw bytes and tied to its expense by ExpenseId.
 */
namespace GartaRio.Model;

public class Receipt
{
    public int Id { get; set; }
    public int ExpenseId { get; set; }
    public byte[]? Data { get; set; }
    public string? Date { get; set; }
}
