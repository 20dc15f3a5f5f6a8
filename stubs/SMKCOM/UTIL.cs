// Stand-in for UTIL of the maker's SMKCOM library: the hex SHA-256 of a text.
using System.Security.Cryptography;
using System.Text;

namespace SMKCOM
{
    public class UTIL
    {
        public static string sha256(string text)
        {
            StringBuilder hex = new StringBuilder();
            using (SHA256 sha = SHA256.Create())
            {
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
            }
            return hex.ToString();
        }
    }
}
