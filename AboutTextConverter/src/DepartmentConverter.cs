/*
 * Splits text such as an organization name into successive units that end in known divider words
 * and adds each unit to the document as a numbered field. LoadPlugin reads
 * DepartmentConverterSettings, takes the divider words from the first column of each row of the
 * file at Path and joins them into one regular expression in m_regText. ConvertText repeatedly
 * cuts the shortest leading piece that ends in a divider, and whatever is left becomes the last
 * field. The settings, dividers and pattern from loading serve every later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.FileIO;

using AboutPlugin;

namespace AboutTextConverter
{
    /// <summary>
    /// コンバーター設定
    /// </summary>
    public class DepartmentConverterSettings
    {
        /// <summary>
        /// 辞書名
        /// </summary>
        public string Path;

        /// <summary>
        /// 文字コード
        /// </summary>
        public string Charset;

        /// <summary>
        /// 区切り文字
        /// </summary>
        public string[] Delimiters;

        /// <summary>
        /// フィールド名
        /// </summary>
        public string Field;

        /// <summary>
        /// 最大抽出個数
        /// </summary>
        public int Max;
    }

    /// <summary>
    /// 所属部抽出コンバータプラグインクラス
    /// </summary>
    class DepartmentConverter : ITextConverter
    {
        /// <summary>
        /// コンバータ設定オブジェクト
        /// </summary>
        protected DepartmentConverterSettings m_settings;

        /// <summary>
        /// 課分割文字列
        /// </summary>
        protected List<string> m_deviders;

        /// <summary>
        /// インデックスマネージャ
        /// </summary>
        protected IAboutIndexManager m_indexManager;

        /// <summary>
        /// 課分割正規表現文字列
        /// </summary>
        protected string m_regText;

        /// <summary>
        /// プラグイン読み込み
        /// </summary>
        /// <param name="module">モジュール新定</param>
        /// <param name="configManager">コンフィグ</param>
        /// <param name="indexManager">インデックスマネージャ</param>
        public void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager) 
        {
            this.m_indexManager = indexManager;
            this.m_deviders     = new List<string>();
            // With no Config the file name departmentconverter-settings.txt is used; Charset falls
            // back to Shift_JIS.
            m_settings          = (DepartmentConverterSettings)configManager.Deserialize(typeof(DepartmentConverterSettings), 
                               string.IsNullOrEmpty(module.Config) ? "departmentconverter-settings.txt" : module.Config);
            var encoding        = string.IsNullOrEmpty(this.m_settings.Charset) ? "Shift_JIS" : m_settings.Charset;


            //課名設定ファイル読み込み
            using (var parser = new TextFieldParser(configManager.GetInputStream(this.m_settings.Path), Encoding.GetEncoding(encoding)))
            {
                if (m_settings.Delimiters != null && m_settings.Delimiters.Length > 0)
                {
                    for (int i = 0 ; i < m_settings.Delimiters.Length ; ++i)
                    {
                        // The escapes \\t, \\s and \\1 become tab, space and the U+0001 character,
                        // and the settings array is rewritten in place; with no delimiters the
                        // file is read as tab-separated.
                        if      (m_settings.Delimiters[i] == "\\t") { m_settings.Delimiters[i] = "\t";        }
                        else if (m_settings.Delimiters[i] == "\\s") { m_settings.Delimiters[i] = " ";         }
                        else if (m_settings.Delimiters[i] == "\\1") { m_settings.Delimiters[i] = "\u0001";    }
                    }

                    parser.Delimiters      = m_settings.Delimiters;
                }
                else
                {
                    parser.Delimiters      = new string[] { "\t" };
                }

                // Lines starting with # are skipped and fields are trimmed; a row whose first
                // field is empty adds nothing.
                parser.CommentTokens   = new string[]{"#"};
                parser.TrimWhiteSpace  = true;

                while (parser.EndOfData == false)
                {
                    string[] row           = parser.ReadFields();
                    if (row.Length == 0 || string.IsNullOrEmpty(row[0]) == true) { continue; }

                    this.m_deviders.Add(row[0]);
                }
            }

            //課分割正規表現の作成
            StringBuilder sb = new StringBuilder();
            foreach (string devider in this.m_deviders)
            {
                if (sb.Length == 0) { sb.Append("^.*?("); }
                else                { sb.Append("|");     }

                // Words are inserted unescaped, so regex metacharacters in the file act as pattern
                // syntax. Example: the words 部 and 課 give ^.*?(部|課), which matches the shortest
                // prefix ending in either word.
                sb.Append(devider);
            }

            // With no words the pattern stays empty and matches zero characters, so ConvertText
            // stops at once and stores the whole text as one field.
            if (sb.Length > 0) { sb.Append(")"); }

            this.m_regText = sb.ToString();
        }

        /// <summary>
        /// テキスト変換
        /// </summary>
        /// <param name="doc">ドキュメント</param>
        /// <param name="type">タイプ</param>
        /// <param name="subType">サブタイプ</param>
        /// <param name="fi">フォーマットインフォメーション</param>
        /// <param name="text">テキスト</param>
        /// <param name="match">変換チェック真偽</param>
        public bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match)
        {
            // Empty input adds nothing and returns match as passed in; text itself is never
            // changed.
            if (string.IsNullOrEmpty(text) == true) { return match; }

            string    localText = text;
            Int32     idx       = 1;
            string    fieldName;
            Regex     reg;
            Match     m;

            // A Max of 0 means no limit; otherwise at most Max fields are made, the last being the
            // remainder. Example with fi.Text Dept and the words 部 and 課: 営業部第一課東京 gives Dept1
            // 営業部, Dept2 第一課 and Dept3 東京, while Max 2 gives Dept1 営業部 and Dept2 第一課東京.
            while (this.m_settings.Max == 0 || this.m_settings.Max > idx)
            {
                if (string.IsNullOrEmpty(localText) == true) { break; }

                reg = new Regex(this.m_regText, RegexOptions.Multiline);
                m   = reg.Match(localText);
                
                // A zero-length match ends the loop, which keeps an empty pattern from cutting
                // nothing forever.
                if (m.Success == false || m.Length == 0) { break; }

                match     = true;
                fieldName = string.Format(string.Format("{0}{1}", fi.Text, idx));

                doc.Add(this.m_indexManager.CreateField(fieldName, m.Value, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));

                // The matched length is cut from the front and the rest is trimmed, so spaces
                // between units do not start the next field.
                localText = localText.Substring(m.Length).Trim();
                ++ idx;
            
            }

            if (string.IsNullOrEmpty(localText) == false)
            {
                match     = true;
                fieldName = string.Format(string.Format("{0}{1}", fi.Text, idx));
                doc.Add(this.m_indexManager.CreateField(fieldName, localText, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
            }

            return match;
        }

        /// <summary>
        /// プラグイン開放
        /// </summary>
        public void UnloadPlugin() 
        {

        }
    }
}
