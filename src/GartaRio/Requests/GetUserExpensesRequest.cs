/*
 * Asks for a user's expenses in one company, between start and end dates given as strings.
 */
namespace GartaRio.Requests;

public class GetUserExpensesRequest : RequestBase
{
    public string AppCode { get; set; }
    public string CompanyNumber { get; set; }
    public string StartDate { get; set; }
    public string EndDate { get; set; }

    public string GetIdentifier()
    {
        // Joins all four fields with no separator, and null fields add nothing.
        return AppCode + CompanyNumber + StartDate + EndDate;
    }
}
