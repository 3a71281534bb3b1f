/*
 * Compares pairs of document fields named in FormatInfo and reports the outcome. ConvertText picks
 * a mode from fi.Text. ReportUnmatch compares field by field, puts the new-side names of differing
 * fields in text and adds one Result_ field per pair to the document. ReportCompare joins each
 * side's values and puts a single verdict in text. Both modes need Old and New as comma-separated
 * lists of equal length and throw otherwise, and DataCompareField carries the added result values.
 */
using System;
using System.Linq;
using System.Text;

using AboutPlugin;

namespace AboutTextConverter
{
    /// <summary>
    /// Aboutデータ検証システム用 データ比較コンバータ
    ///
    /// 1.ReportUnmatch
    ///　比較対象の複数フィールドに対し、各項目を比較し、比較結果列にフィールド名 or エラー文字列を格納する。
    ///　 ※比較対象のフィールド数は一致しなければならない。
    ///
    /// 　フォーマット
    ///     <FormatInfo Match="always" Text="ReportUnmatch" Old="変更前1,変更前2,変更前3" New="変更後1,変更後2,変更後3"/>
    ///
    /// 　格納項目は以下の通り
    ///     text：項目不一致 or NEWなし or OLDなしだったフィールドを格納。項目順に,区切りで格納する。
    ///
    ///　 生成項目は以下の通り
    ///     Result_変更前1 : 項目1の比較結果
    ///     Result_変更前2 : 項目2の比較結果
    ///     Result_変更前3 : 項目3の比較結果
    ///
    /// 2.ReportCompare
    ///　比較対象の複数フィールドの値を全てつなげた文字列を比較し、結果をformatinfo.textに比較結果を格納し返却する。
    ///　　※比較対象のフィールド数は一致しなければならない。
    ///
    /// 　フォーマット
    ///     <FormatInfo Match="always" Text="ReportCompare" Old="変更前1,変更前2,変更前3" New="変更後1,変更後2,変更後3"/>
    ///
    /// 　格納項目は以下の通り
    ///     text：比較結果。以下の文字列。文字列長オーバー等でエラーが発生した場合は空文字を返す。
    ///
    ///　 生成項目は以下の通り
    ///     なし
    /// </summary>
    class DataCompareConverter : ITextConverter
    {
        /// <summary>
        /// プラグイン読み込み
        /// </summary>
        /// <param name="module">プラグインモジュール</param>
        /// <param name="configManager">コンフィグマネージャ</param>
        public void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager) { }

        public bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match)
        {
            // Without a mode name nothing happens and text is kept; an unknown name, matched
            // case-insensitively, does the same.
            if (string.IsNullOrEmpty(fi.Text) == true) { return false; }

            switch (fi.Text.ToLower())
            {
                case "reportunmatch":
                // The NoCase variant shares the unmatch path, which reads fi.Text again to turn on
                // case-insensitive comparison.
                case "reportunmatchnocase": { return this.ConvertTextReportUnmatch(doc, type, subType, fi, ref text, ref match); }
                case "reportcompare":       { return this.ConvertTextReportCompare(doc, type, subType, fi, ref text, ref match); }
                default:                    { return false; }
            }
        }

        /// <summary>
        /// 比較対象の複数フィールドに対し、各項目を比較し、比較結果列にフィールド名 or エラー文字列を格納する比較処理
        /// </summary>
        /// <param name="doc">Documentオブジェクト</param>
        /// <param name="type">フィールドタイプ</param>
        /// <param name="subType">サブフィールドタイプ</param>
        /// <param name="fi">formatinfo情報</param>
        /// <param name="text">変換対象テキスト</param>
        /// <param name="match">マッチ結果</param>
        /// <returns></returns>
        protected bool ConvertTextReportUnmatch(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match)
        {
            if (string.IsNullOrEmpty(fi.Old) == true) { throw new Exception("Oldが指定されていません。"); }
            if (string.IsNullOrEmpty(fi.New) == true) { throw new Exception("Newが指定されていません。"); }

            // Names are split on commas without trimming, so a space after a comma becomes part of
            // the field name looked up.
            string[] cols1      = fi.Old.Split(',');
            string[] cols2      = fi.New.Split(',');
            bool     nocase     = fi.Text.ToLower() == "reportunmatchnocase";

            StringBuilder sb = new StringBuilder("");

            if (cols1.Length != cols2.Length)
            {
                throw new Exception("NewとOldの指定フィールド数が一致しません。");
            }

            // Example: Old="a,b" and New="c,d", with a equal to c and b different from d, give
            // text "d", an empty Result_a and a Result_b of 不一致.
            for (int i = 0; i < cols1.Length; ++i)
            {
                string text1      = doc.Get(cols1[i]);
                string text2      = doc.Get(cols2[i]);
                string resultName = "Result_" + cols1[i];

                // nocase makes the comparison ignore case; equal pairs still get a Result_ field,
                // with an empty value.
                if (string.Compare(text1, text2, nocase) != 0)
                {
                    // Commas go only between names, so text holds the New-side names of the
                    // differing pairs in list order.
                    if (sb.Length > 0) { sb.Append(","); }
                    sb.Append(cols2[i]);

                    // string.Compare places null before the empty string, so a null old value
                    // against an empty new one counts as different, and because the old side is
                    // checked first it is labelled OLDなし.
                    if (string.IsNullOrEmpty(text1) == true)
                    {
                        doc.Add(new DataCompareField(resultName, "OLDなし"));
                    }
                    else if (string.IsNullOrEmpty(text2) == true)
                    {
                        doc.Add(new DataCompareField(resultName, "NEWなし"));
                    }
                    else
                    {
                        doc.Add(new DataCompareField(resultName, "不一致"));
                    }
                }
                else
                {
                    doc.Add(new DataCompareField(resultName, ""));
                }
            }

            // text is empty when every pair matched, and the method returns true in every case
            // that does not throw.
            text = sb.ToString();
            return true;
        }

        /// <summary>
        /// 比較対象の複数フィールドの値を全てつなげた文字列を比較する
        /// </summary>
        /// <param name="doc">Documentオブジェクト</param>
        /// <param name="type">フィールドタイプ</param>
        /// <param name="subType">サブフィールドタイプ</param>
        /// <param name="fi">formatinfo情報</param>
        /// <param name="text">変換対象テキスト</param>
        /// <param name="match">マッチ結果</param>
        /// <returns></returns>
        protected bool ConvertTextReportCompare(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match)
        {
            if (string.IsNullOrEmpty(fi.Old) == true) { throw new Exception("Oldが指定されていません。"); }
            if (string.IsNullOrEmpty(fi.New) == true) { throw new Exception("Newが指定されていません。"); }

            string[] cols1 = fi.Old.Split(',');
            string[] cols2 = fi.New.Split(',');

            StringBuilder sb1 = new StringBuilder("");
            StringBuilder sb2 = new StringBuilder("");

            string text1;
            string text2;
            int result;

            if (cols1.Length != cols2.Length)
            {
                throw new Exception("NewとOldの指定フィールド数が一致しません。");
            }

            for (int i = 0; i < cols1.Length; ++i)
            {
                // Empty values are skipped and the rest are joined with no separator, so "ab"+"c"
                // and "a"+"bc" compare equal.
                string col1 = doc.Get(cols1[i]);
                if (string.IsNullOrEmpty(col1) == false) { sb1.Append(col1); }
            }

            for (int i = 0; i < cols2.Length; ++i)
            {
                string col2 = doc.Get(cols2[i]);
                if (string.IsNullOrEmpty(col2) == false) { sb2.Append(col2); }
            }

            text1  = sb1.ToString();
            text2  = sb2.ToString();
            // This is a culture-sensitive, case-sensitive comparison of the two joined strings.
            result = string.Compare(text1, text2);

            // Equality is tested first, so two empty sides give 等しい rather than a missing-side
            // message.
            if      (result == 0)                     { text = "等しい"; }
            else if (string.IsNullOrEmpty(text1) == true) { text = "OLDが存在しない"; }
            else if (string.IsNullOrEmpty(text2) == true) { text = "NEWが存在しない"; }
            else if (result > 0)                    { text = "OLDが大きい"; }
            else if (result < 0)                    { text = "NEWが大きい"; }

            return true;
        }

        /// <summary>
        /// プラグイン開放
        /// </summary>
        public void UnloadPlugin() { }
    }

    /// <summary>
    /// 独自IndexableFieldクラス
    /// </summary>
    public class DataCompareField : IAboutField
    {
        /// <summary>
        /// Fixes every result field as a stored, analyzed string that keeps term frequencies and
        /// positions; the setters are protected, so only subclasses can change the values after
        /// construction.
        /// </summary>
        public DataCompareField(string n, string v)
        {
            Name                     = n;
            Value                    = v;
            Type                     = AboutFieldType.String;
            Index                    = DocumentField.FieldIndex.ANALYZED;
            Store                    = DocumentField.FieldStore.YES;
            OmitTermFreqAndPositions = false;
        }

        public string                  Name                     { get;  protected set; }
        public string                  Value                    { get;  protected set; }
        public AboutFieldType          Type                     { get;  protected set; }
        public DocumentField.FieldIndex     Index                    { get;  protected set; }
        public DocumentField.FieldStore     Store                    { get;  protected set; }
        public bool                    OmitTermFreqAndPositions { get;  protected set; }
    }
}
