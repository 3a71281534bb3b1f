/*
 * Splits text on the separator in fi.Text, adds every piece except the last as a stored, analyzed
 * field named fi.New, and hands the last piece back as the converted text.
 */
using System;
using System.Linq;
using AboutPlugin;
using AboutUtil;
using System.Xml.Serialization;
using AboutIndexManager;


namespace AboutTextConverter
{
    /// <summary>
    /// 指定されたタグ間に記述されている文字列を分割する対応を行います。
    /// </summary>
    public class SplitStringConverter : ITextConverter
    {
        private IAboutIndexManager m_indexManager;
        
        public void LoadPlugin(PluginModule module, 
                                    IAboutConfigManager configManager, 
                                    IAboutIndexManager indexManager)
        {
            m_indexManager = indexManager;
        }

        public bool ConvertText( IAboutDocument doc,
                                        string type,
                                        string subType,
                                        FormatInfo fi,
                                        ref string text,
                                        ref bool match )
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(fi.Text))
            {
                return false;
            }

            // 分割
            string[] sp = { fi.Text };
            // Empty pieces are dropped, so "a,,b," split on "," gives a and b: a becomes a field
            // and b the new text.
            var lines = text.Split(sp, StringSplitOptions.RemoveEmptyEntries);
            var cnt = lines.Count();

            // 0件は終了する
            if (cnt == 0) return false;

            // The loop stops before the last piece, which is kept for the returned text; with a
            // single piece no field is added and true is still returned.
            for (int i = 0; i < cnt - 1; i++ )
            {
                var line = lines[i];
                if (string.IsNullOrEmpty(line)) continue;

                doc.Add(m_indexManager.CreateField(
                            fi.New,
                            line,
                            DocumentField.FieldStore.YES,
                            DocumentField.FieldIndex.ANALYZED));
            }

            // 最後の値は返り値に返す
            text = lines[cnt - 1];

            // 現状無条件 
            return true;
        }

        public void UnloadPlugin()
        {
        }
    }

}
