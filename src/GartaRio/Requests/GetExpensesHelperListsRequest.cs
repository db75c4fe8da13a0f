/*
 * Asks for the lookup lists for one app code and company number.
 */
namespace GartaRio.Requests;

public class GetExpensesHelperListsRequest : RequestBase
{
    public string AppCode { get; set; }
    public string CompanyNumber { get; set; }
}
