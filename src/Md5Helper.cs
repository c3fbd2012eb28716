/*
 * Hashes the string's bytes in the given encoding with MD5 and returns the 16-byte digest as 32
 * uppercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace LorneMex
{
    public static class Md5Helper
    {
        public static string GetMD5HashFromString(string source, Encoding encoding)
        {
            StringBuilder ret = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                foreach (byte b in md5.ComputeHash(encoding.GetBytes(source)))
                {
                    // X2 keeps the leading zero of each byte, so 0x0A gives "0A" and every byte
                    // takes exactly two characters.
                    ret.AppendFormat("{0:X2}", b);
                }
            }
            return ret.ToString();
        }
    }
}
