using System.Collections.Generic;
using System.Text;

namespace AboutTextConverter.Util
{
    /// <summary>
    /// 2バイト･1バイト文字変換: replaces every dictionary key found in a text by its value, longest key first.
    /// Without a dictionary the full-width ASCII forms (！ to ～) and the full-width space become one-byte characters.
    /// </summary>
    public class TwoByteConvertUtil
    {
        protected readonly Dictionary<string, string> m_dictionary;
        private readonly int m_maxKeyLength;

        public TwoByteConvertUtil(Dictionary<string, string> dictionary)
        {
            m_dictionary = dictionary ?? CreateWideToNarrowDictionary(true);
            m_maxKeyLength = 0;
            foreach (var key in m_dictionary.Keys)
                if (key.Length > m_maxKeyLength) m_maxKeyLength = key.Length;
        }

        /// <summary>Full-width U+FF01..U+FF5E to U+0021..U+007E, and (withSpace) U+3000 to a space.</summary>
        protected static Dictionary<string, string> CreateWideToNarrowDictionary(bool withSpace)
        {
            var dictionary = new Dictionary<string, string>();
            for (char c = '\uFF01'; c <= '\uFF5E'; c++)
                dictionary.Add(c.ToString(), ((char)(c - 0xFEE0)).ToString());
            if (withSpace) dictionary.Add("\u3000", " ");
            return dictionary;
        }

        /// <summary>Converts text into result; true when at least one dictionary entry was applied. A null text stays null.</summary>
        public bool TryConvert(string text, out string result)
        {
            result = text;
            if (string.IsNullOrEmpty(text) || m_maxKeyLength == 0) return false;

            var sb = new StringBuilder(text.Length);
            bool converted = false;
            int i = 0;
            while (i < text.Length)
            {
                int length = System.Math.Min(m_maxKeyLength, text.Length - i);
                string value = null;
                for (; length > 0; length--)
                    if (m_dictionary.TryGetValue(text.Substring(i, length), out value)) break;

                if (length == 0)
                {
                    sb.Append(text[i]);
                    i++;
                    continue;
                }
                sb.Append(value);
                i += length;
                converted = true;
            }
            result = sb.ToString();
            return converted;
        }

        public string Convert(string text)
        {
            string result;
            TryConvert(text, out result);
            return result;
        }
    }
}
