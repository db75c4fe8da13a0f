/*
 * Contract turning a password plus app code, company number and initials into one encrypted
 * string.
 */
namespace BraleTec
{
    public interface IEncryptor
    {
        string Encrypt(string Password, string AppCode, string CompanyNumber, string Initials);
    }
}
