/*
 * Runs text through TwoByteConvertUtil and logs the time each conversion took. The utility exists
 * only between LoadPlugin and UnloadPlugin, and calling ConvertText outside that window throws
 * InvalidOperationException.
 */
using System;
using System.Reflection;
using AboutPlugin;
using AboutTextConverter.Util;
using AboutUtil;

namespace AboutTextConverter
{
    /// <summary>
    /// 2バイト･1バイト文字変換クラス
    /// </summary>
    public class TwoByteTextConverter : ITextConverter
    {
        private TwoByteConvertUtil m_util;

        public TwoByteTextConverter()
        {
        }

        public void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager)
        {
            m_util = new TwoByteConvertUtil(null);
        }

        public bool ConvertText( IAboutDocument doc,
                              string type,
                              string subType,
                              FormatInfo fi,
                              ref string text,
                              ref bool match)
        {
            if(m_util == null)
            {
                throw new InvalidOperationException("LoadPluginを実行後、ConvertTextを呼び出してください。");
            }
            var tm = new TimeMeasure();
            tm.Start();
            // TryConvert writes its output straight back into text, and its success flag becomes
            // the return value.
            var ret =  m_util.TryConvert(text, out text);
            LogWriter.WriteMesuring(string.Format("{0}", tm.Stop()), Helpers.GetMethodFullName(MethodInfo.GetCurrentMethod()));
            return ret;
        }

        public void UnloadPlugin()
        {
            m_util = null;
        }
    }
}
