/*
 * Replaces text with the MD5 hash of its UTF-8 bytes when fi.Type is MD5Hash, and throws for every
 * other type; loading and unloading do nothing.
 */
using System;
using System.Linq;
using System.Text;

using AboutPlugin;
using System.Security.Cryptography;

namespace AboutTextConverter
{
    internal class CryptoConverter : ITextConverter
    {
        public virtual void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager) { }
        public virtual bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match)
        {
            if (fi.Type == "MD5Hash")
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

                byte[] p = Encoding.UTF8.GetBytes(text);
                byte[] q = md5.ComputeHash(p);

                StringBuilder sb = new StringBuilder();

                foreach (byte c in q)
                {
                    // The x2 format writes each byte as two lowercase hex digits, so the 16-byte
                    // hash becomes a 32-character string.
                    sb.Append(c.ToString("x2"));
                }
                text = sb.ToString();

                return true;
            }
            else throw new Exception(fi.Type + "はサポートされていません。");
        }
        public virtual void UnloadPlugin() { }
    }
}
