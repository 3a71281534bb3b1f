/*
 * Holds the settings that AlphanumericSymbolOneByteConverter deserializes. They say whether to
 * replace or extend the default table, give the dictionary file with its encoding, delimiter and
 * column indexes, and list the characters to leave unconverted. The constructor supplies defaults,
 * and Validate checks the data annotation attributes before the converter uses the values.
 */
namespace AboutTextConverter
{
    using AboutUtil;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;

    /// <summary>
    /// 変換設定ファイルクラス
    /// </summary>
    public class SymbolOneByteConvertDictionary
    {
        /// <summary>
        /// デフォルトの辞書に上書きするかどうか
        /// </summary>
        public SymbolOneByteConvertType Type { get; set; }

        /// <summary>
        /// 変換辞書のファイルパス
        /// </summary>
        [Path(IgnoreNull = true)]
        public string Path { get; set; }

        /// <summary>
        /// 文字エンコード
        /// </summary>
        [Required]
        public string Encoding { get; set; }

        /// <summary>
        /// 区切り文字
        /// </summary>
        [Required]
        public string Delimit { get; set; }

        /// <summary>
        /// 変換前文字のフィールドインデックス
        /// </summary>
        [Range(-1, Int32.MaxValue)]
        public int SourceIndex { get; set; }

        /// <summary>
        /// 変換後の文字のフィールドインデックス
        /// </summary>
        [Range(-1, Int32.MaxValue)]
        public int TargetIndex { get; set; }

        /// <summary>
        /// 例外リストxmlに配列として表現するためのアノテーションです。
        /// </summary>
        [XmlArrayItem("TwoByteString")]
        public List<string> ExceptionList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SymbolOneByteConvertDictionary()
        {
            // The defaults read a UTF-8, comma-separated file with the source character in column
            // 0 and the target in column 1.
            this.Encoding = "utf-8";
            this.Delimit = ",";
            this.SourceIndex = 0;
            this.TargetIndex = 1;
        }

        /// <summary>
        /// ファイルの値をバリデートします
        /// </summary>
        /// <returns>バリデート結果を返します</returns>
        public bool Validate()
        {
            EntityValidationResult result = ValidationHelper.ValidateEntity<SymbolOneByteConvertDictionary>(this);

            if (result.HasError)
            {
                // All error messages are joined into one fatal log entry; the converter then
                // throws with the module name and config.
                LogWriter.Write(LogLevel.Fatal, string.Join(", ", result.Errors.Select(error => error.ErrorMessage)), Helpers.GetMethodFullName(System.Reflection.MethodBase.GetCurrentMethod()));
                return false;
            }

            return true;
        }
    }
}
