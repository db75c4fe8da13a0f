/*
 * Adds no fields, so the request carries only the RequestBase credentials.
 */
namespace GartaRio.Requests;

public class GetUserCarsRequest : RequestBase
{
}
