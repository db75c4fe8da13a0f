/*
 * Base for the request classes; it supplies user initials, a password hash and an API key that
 * starts with a preset default.
 */
namespace GartaRio.Requests;

public class RequestBase
{
    public string UserInitials { get; set; }
    public string UserPasswordHash { get; set; }
    public string ApiKey { get; set; } = "YOUR_API_KEY";
}
