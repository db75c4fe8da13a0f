using System.Security.Cryptography;
using System.Text;

namespace BraleTec
{
    /// <summary>
    /// SHA-256 of Password + AppCode + CompanyNumber + Initials (UTF-8), as lower-case hex.
    /// </summary>
    public class Encryptor : IEncryptor
    {
        public string Encrypt(string Password, string AppCode, string CompanyNumber, string Initials) =>
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Password + AppCode + CompanyNumber + Initials)));
    }
}
