using System.Collections.Generic;

namespace AboutTextConverter.Util
{
    /// <summary>
    /// 英数記号全角半角変換: full-width alphanumerics and symbols to half-width, through DefalutConvertDictionary or the
    /// dictionary given.
    /// </summary>
    public class AlphanumericSymbolOneByteConvertUtil : TwoByteConvertUtil
    {
        /// <summary>A fresh copy on every call (！ to ～ into ! to ~), so callers may add to it and remove from it.</summary>
        public static Dictionary<string, string> DefalutConvertDictionary
        {
            get { return CreateWideToNarrowDictionary(false); }
        }

        public AlphanumericSymbolOneByteConvertUtil(Dictionary<string, string> dictionary)
            : base(dictionary ?? DefalutConvertDictionary)
        {
        }
    }
}
