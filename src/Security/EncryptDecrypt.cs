/*
 * Holds a cookie-name constant and turns text into an MD5 digest string.
 */
using System.Security.Cryptography;
using System.Text;

namespace ValdeRel.Security
{
    public class EncryptDecrypt
    {
        // Giriş zamanını tutan çerezin adı
        public const string session_controldatetime = "session_controldatetime";

        public string MD5Sifreleme(string metin)
        {
            // UTF-8 bytes give a 16-byte digest, written as 32 uppercase hex characters.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(metin)));
        }
    }
}
