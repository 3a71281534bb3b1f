/*
 * Hashes a string's UTF-8 bytes with MD5 and returns 32 lowercase hex digits, the same form as the
 * file hash.
 */
using System.Security.Cryptography;
using System.Text;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class StringEctension
    {
        internal static string GetMd5Hash(this string source)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                byte[] targetData = Encoding.UTF8.GetBytes(source);
                return md5.ComputeHash(targetData).ConvertHex();
            }
        }
    }
}
