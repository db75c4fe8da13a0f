/*
 * Asks for company settings by app code, company number and language code.
 */
namespace GartaRio.Requests;

public class GetCompanySettingsRequest : RequestBase
{
    public string AppCode { get; set; }
    public string CompanyNumber { get; set; }
    public string LanguageCode { get; set; }
}
