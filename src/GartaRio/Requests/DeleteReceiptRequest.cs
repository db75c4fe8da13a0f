/*
 * Asks to delete a single receipt by its id, with RequestBase credentials.
 */
namespace GartaRio.Requests;

public class DeleteReceiptRequest : RequestBase
{
    public int ReceiptId { get; set; }
}
