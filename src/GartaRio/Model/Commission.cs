/*
 * A commission record that Expense can point to, linked to an address by AddressId.
 */
namespace GartaRio.Model;

public class Commission
{
    public int Id { get; set; }
    public string? Number { get; set; }
    public string? Description { get; set; }
    public int AddressId { get; set; }
    /// <summary>
    /// Built the same way as Client.FullName, so null parts become empty text.
    /// </summary>
    public string FullName => Number + " - " + Description;
}
