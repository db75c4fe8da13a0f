/*
 * A client record that Expense can point to through its Client property.
 */
namespace GartaRio.Model;

public class Client
{
    public int Id { get; set; }
    public string? Number { get; set; }
    public string? Name { get; set; }
    public string? PostCode { get; set; }
    public string? Location { get; set; }
    /// <summary>
    /// A null Number or Name joins as empty text, so FullName is never null; for example "7" and
    /// null give "7 - ".
    /// </summary>
    public string FullName => Number + " - " + Name;
}
