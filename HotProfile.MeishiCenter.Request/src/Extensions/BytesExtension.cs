/*
 * Turns bytes into lowercase hexadecimal with two digits per byte, the form the MD5 helpers
 * return; for example bytes 0x0A and 0xFF give "0aff".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class BytesExtension
    {
        public static string ConvertHex(this IEnumerable<byte> bytes)
        {
            var sb = new StringBuilder();
            foreach (var b in bytes)
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
