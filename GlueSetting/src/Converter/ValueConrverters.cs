using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using AboutPlugin;

namespace GlueSetting.Converter
{
    #region Valueをテキスト値に変換するコンバータ ValueToTextConverter
    /// <summary>
    /// Valueをテキスト値に変換するコンバータ
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class ValueToTextConverter : IValueConverter
    {
        #region メンバ変数
        /// <summary>
        /// Value-Text Pair
        /// </summary>
        private List<BlockItemValueTextPair> m_valueTextItems;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// ValueをTextに変換するValue-Text Pairを受け取り初期化
        /// </summary>
        public ValueToTextConverter(List<BlockItemValueTextPair> valueTextItems)
        {
            m_valueTextItems = valueTextItems;
        }
        #endregion

        #region TwoWayバインディング動作
        /// <summary>
        /// 値 -> テキスト解決
        /// ソース側からターゲット側へ変換する処理(Value -> Text)
        /// </summary>
        /// <param name="value">変換元の値</param>
        /// <param name="targetType">変換したい値</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>変換した値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not found in the pairs is shown as its raw value. With no pairs
            // configured, every value is shown as is.
            if (value == null) return string.Empty;
            string targetValue = value.ToString();
            if (m_valueTextItems == null || m_valueTextItems.Count <= 0 ) return targetValue;

            BlockItemValueTextPair targetItem =
                m_valueTextItems.Find(s => s.Value == targetValue);
            return targetItem != null ? targetItem.Text : targetValue;
        }

        /// <summary>
        /// テキスト -> 値 の解決
        /// ターゲット側からソース側へ変換する(Text -> Value)
        /// </summary>
        /// <param name="value">変換元の値</param>
        /// <param name="targetType">変換したい値</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>変換した値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only. A two-way binding would write an empty string back to the source.
            return string.Empty;
        }
        #endregion
    }
    #endregion

    #region パスワード値をマスク値表示にコンバートする PasswordMaskConverter
    /// <summary>
    /// パスワード値をマスク値表示にコンバートする
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class PasswordMaskConverter : IValueConverter
    {
        /// <summary>
        /// 値 -> テキスト解決
        /// ソース側からターゲット側へ変換する(Value -> Text)
        /// </summary>
        /// <param name="value">変換元の値</param>
        /// <param name="targetType">変換したい値</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>変換した値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            var initValue = value.ToString();
            if (string.IsNullOrEmpty(initValue)) return string.Empty;
            string inputValue = string.Empty;
            try
            {
                // Values that fail to decrypt are treated as plain text. Either way, only the
                // length is shown, never the content.
                inputValue = AboutUtil.TextEncrypter.DecryptString(initValue);
            }
            catch
            {
                inputValue = initValue;
            }

            // Each character becomes one mask symbol, so the length of the real value is still
            // visible.
            return new string('●', inputValue.Length);
        }

        /// <summary>
        /// テキスト -> 値 の解決
        /// ターゲット側からソース側へ変換する(Text -> Value)
        /// </summary>
        /// <param name="value">変換元の値</param>
        /// <param name="targetType">変換したい値</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>変換した値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only. A two-way binding would clear the stored password.
            return string.Empty;
        }
    }
    #endregion
}
