using System.Collections.Generic;

namespace AboutTextConverter
{
    /// <summary>
    /// HashID変換用設定クラス
    /// </summary>
    public class HlcIdConverterSettings
    {
        /// <summary>
        /// IDの元になるフィールドリスト
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Field")]
        public List<string> UniqueFields { get; set; }

        /// <summary>
        /// 固定値のフィールド
        /// </summary>
        public string FixedValue { get; set; }

        /// <summary>
        /// 出力フォーマット
        /// 特に指定がなければ "000000" を推奨
        /// </summary>
        public string IdFormat { get; set; }

        /// <summary>
        /// 出力ファイル
        /// State.txtの内容で付与された番号とUniqueFields、または固定値の対を出力する
        /// </summary>
        public string Output { get; set; }

        /// <summary>
        /// When true each line of the Output file is encrypted and must be decrypted on load, so
        /// changing it makes existing files unreadable.
        /// </summary>
        public bool Encrypt { get; set; }
    }
}
