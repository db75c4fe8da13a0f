/*
 * Sends a new car's registration and description, together with a Guid identifier.
 */
namespace GartaRio.Requests;

public class InsertCarRequest : RequestBase
{
    public string Registration { get; set; }
    public string Description { get; set; }

    public Guid Identifier { get; set; }
}
