/*
 * Encrypts strings with DES into uppercase hex and decrypts that hex back, using the provider's
 * default cipher mode and padding. Both methods take the first eight characters of key, as ASCII
 * bytes, for both the key and the IV, so the same key string must be passed to each. Any failure,
 * including a key shorter than eight characters, bad hex or a wrong key, is swallowed and returned
 * as an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace LorneMex
{
    /// <summary>
    /// DES加密解密帮助类
    /// </summary>
    public class DesCrypHelper
    {
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string EncodeDES(string str, string key)
        {
            try
            {
                DESCryptoServiceProvider desEncrypt = new DESCryptoServiceProvider();//构建DES实例

                desEncrypt.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(key.Substring(0, 8));
                desEncrypt.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(key.Substring(0, 8));

                // Padding rounds the cipher output up to whole 8-byte blocks, so "abc" (3 UTF-8
                // bytes) encrypts to 8 bytes and 16 hex characters.
                byte[] byt = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(str);

                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, desEncrypt.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                StringBuilder ret = new StringBuilder();
                foreach (byte b in ms.ToArray())
                {
                    ret.AppendFormat("{0:X2}", b);
                }
                ms.Close();
                return ret.ToString();
            }
            catch (Exception) { return ""; }
        }
        /// <summary>
        ///DES解密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DecodeDES(string str, string key)
        {
            try
            {
                DESCryptoServiceProvider desEncrypt = new DESCryptoServiceProvider();//构建DES实例
                desEncrypt.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(key.Substring(0, 8));
                desEncrypt.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(key.Substring(0, 8));

                // Each pair of hex digits becomes one byte; an odd-length input drops its last
                // character.
                byte[] byt = new byte[str.Length / 2];
                for (int x = 0; x < str.Length / 2; x++)
                {
                    byt[x] = (byte)Convert.ToInt32(str.Substring(x * 2, 2), 16);
                }

                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, desEncrypt.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                ms.Close();

                // MemoryStream.ToArray still returns the written bytes after the stream has been
                // closed above.
                return System.Text.Encoding.GetEncoding("UTF-8").GetString(ms.ToArray());
            }
            catch (Exception) { return ""; }
        }
    }
}
