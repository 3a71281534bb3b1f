/*
 * Builds the table for converting full-width letters, digits and symbols to half-width and applies
 * it to text. LoadPlugin reads an optional settings file. It starts from an empty table or the
 * default one depending on Type, adds rows from a delimited dictionary file, drops the characters
 * in ExceptionList and hands the result to AlphanumericSymbolOneByteConvertUtil, which is kept in
 * m_util. ConvertText depends on that field, so LoadPlugin has to run first, and UnloadPlugin
 * clears the field again.
 */
namespace AboutTextConverter
{
    using AboutPlugin;
    using AboutTextConverter.Util;
    using AboutUtil;
    using Microsoft.VisualBasic.FileIO;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// 英数記号全角半角変換を行うクラス
    /// </summary>
    public class AlphanumericSymbolOneByteConverter : ITextConverter
    {
        /// <summary>
        /// 実際に変換を行うクラスのインスタンス
        /// </summary>
        AlphanumericSymbolOneByteConvertUtil m_util;

        /// <summary>
        /// プラグインノードの読み込み時に呼び出されます。
        /// </summary>
        /// <param name="module">プラグイン設定</param>
        /// <param name="configManager">コンフィグマネージャ</param>
        /// <param name="indexManager">インデックスマネージャ</param>
        public void LoadPlugin(
            PluginModule module,
            IAboutConfigManager configManager,
            IAboutIndexManager indexManager)
        {
            //モジュールが無い、もしくは辞書設定ファイルが無い場合はデフォルトの動作を行うインスタンスを作成
            if (module == null ||
                string.IsNullOrEmpty(module.Config) ||
                configManager.Exists(module.Config) == false)
            {
                // With no usable settings the util receives null instead of a table, which leaves
                // the choice of converted characters to AlphanumericSymbolOneByteConvertUtil.
                m_util = new AlphanumericSymbolOneByteConvertUtil(null);
                return;
            }

            //設定ファイルのデシリアライズ
            var dic = configManager.Deserialize(typeof(SymbolOneByteConvertDictionary), module.Config) as SymbolOneByteConvertDictionary;

            //設定ファイルのバリデート
            if (dic.Validate() == false)
            {
                //不備があり実行をストップ
                throw new Exception(string.Format("設定に不備があります。Name：{0}, Config：{1}", module.Name, module.Config));
            }

            //辞書の上書き設定
            var overwrite = dic.Type;

            //設定によって、デフォルトの辞書を使うか、プロパティの辞書を使うか決める
            Dictionary<string, string> baseDictionary;
            // Overwrite starts from an empty table, so only rows from the dictionary file apply;
            // any other Type adds the file's rows on top of DefalutConvertDictionary.
            if (overwrite == SymbolOneByteConvertType.Overwrite)
            {
                baseDictionary = new Dictionary<string, string>();
            }
            else
            {
                baseDictionary = AlphanumericSymbolOneByteConvertUtil.DefalutConvertDictionary;
            }

            //指定された設定ファイルが存在した場合、読み込み実行
            if (dic.Path != null && configManager.Exists(dic.Path))
            {
                // Encoding.GetEncoding throws for an unknown Encoding name, so a bad name stops
                // loading here.
                using (var stm = configManager.GetInputStream(dic.Path))
                using (var sw = new TextFieldParser(stm, Encoding.GetEncoding(dic.Encoding)))
                {
                    //1行ずつ読み込んでいく
                    sw.SetDelimiters(new string[] { dic.Delimit });
                    sw.TextFieldType = FieldType.Delimited;
                    // Trimming stays off so that a field made only of spaces keeps its value
                    // instead of becoming empty.
                    sw.TrimWhiteSpace = false;
                    string[] rows = null;
                    // Every row needs at least SourceIndex+1 and TargetIndex+1 fields; with the
                    // defaults 0 and 1, a row "Ａ,A" maps Ａ to A. Dictionary.Add throws
                    // ArgumentException when a source character is already in the table, whether
                    // it came from an earlier row or from the starting table.
                    while ((rows = sw.ReadFields()) != null)
                    {
                        //変換前
                        var source = rows[dic.SourceIndex];
                        //変換後
                        var target = rows[dic.TargetIndex];

                        //辞書に追加
                        baseDictionary.Add(source, target);
                    }
                }
            }

            //変換例外リストへに入っている文字を辞書から除外する
            if (dic.ExceptionList != null)
            {
                // This runs after the file is loaded, so an excluded character stays unconverted
                // even if the file listed it; Remove ignores characters that are not in the table.
                dic.ExceptionList.ForEach(exception =>
                {
                    baseDictionary.Remove(exception);
                });
            }

            //実際に変換を行うクラスのインスタンスを作成
            m_util = new AlphanumericSymbolOneByteConvertUtil(baseDictionary);
        }

        /// <summary>
        /// テキストをプラグインを使用して変換する際に呼び出されます。
        /// </summary>
        /// <param name="doc">
        /// 文書クラス。
        /// Plugin.Convert_Document_Pluginの対象となるDocument
        /// </param>
        /// <param name="type">
        /// 文字列型。
        /// Documentに紐つく格納テーブルの型
        /// </param>
        /// <param name="subType">
        /// 文字列型。
        /// Documentに紐つく格納データの形式
        /// </param>
        /// <param name="fi">
        /// FormatInfo型。
        /// 変換プラグインに与えられるテキストに対する変換処理指示情報。
        /// </param>
        /// <param name="text">
        /// ref文字列型。
        /// Plugin.Convert_Text_Pluginの対象となる変換元文字列</param>
        /// <param name="match">
        /// ref文字列型。
        /// 変換後の文字列(未変換の場合は変換元の文字列)
        /// </param>
        /// <returns>
        /// 処理結果。
        /// Plugin.Convert_Text_Pluginのpluginが変換処理を行った場合true、それ以外の場合false </returns>
        public bool ConvertText(
            IAboutDocument doc,
            string type,
            string subType,
            FormatInfo fi,
            ref string text,
            ref bool match)
        {
            if (m_util == null)
            {
                throw new InvalidOperationException("LoadPluginを実行後、ConvertTextを呼び出してください。");
            }

            TimeMeasure measure = new TimeMeasure();
            measure.Start();

            // The converted string replaces text through the out argument; match is left as the
            // caller passed it.
            bool result = m_util.TryConvert(text, out text);

            //処理時間の計測（計測文字列、エンティティ型、アイテムID、キー）
            LogWriter.WriteMesuring(string.Format("{0}", measure.Stop()), Helpers.GetMethodFullName(System.Reflection.MethodBase.GetCurrentMethod()));

            return result;
        }

        /// <summary>
        /// プラグインノードのアンロード時に呼び出されます。
        /// </summary>
        public void UnloadPlugin()
        {
            // After unloading, ConvertText throws InvalidOperationException until LoadPlugin runs
            // again.
            m_util = null;
        }
    }
}
