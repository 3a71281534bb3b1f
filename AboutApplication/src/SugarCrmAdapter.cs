/*
 * Reads processing values from SugarCrm entries: the OCR retry count from the ocr_process_count_c
 * field, and the registered value unchanged. Both methods are virtual so a subclass can change
 * them.
 */
using System;
using AboutSugarCrm;

namespace AboutApplication
{
    /// <summary>
    /// SugarCrmのエントリから処理用の値を取得するクラス
    /// </summary>
    public class SugarCrmAdapter
    {
        /// <summary>
        /// OCR処理回数を取得します。
        /// </summary>
        /// <param name="entry">SugarCrmのエントリ</param>
        /// <returns>OCR処理回数（取得できない場合は0）</returns>
        public virtual int GetRetryCount(SugarCrmEntry entry)
        {
            string countText = ScanDataOcrApplication.GetString(entry.Get("ocr_process_count_c"));
            int count = 0;
            if (!String.IsNullOrEmpty(countText))
            {
                // A failed parse sets count to 0, so "abc" gives 0 and "3" gives 3. An empty field
                // also gives 0.
                int.TryParse(countText, out count);
            }
            return count;
        }

        /// <summary>
        /// 一時登録値を取得します。
        /// </summary>
        /// <param name="registered">登録値</param>
        /// <returns>一時登録値</returns>
        public virtual string GetTempRegistered(string registered)
        {
            // Returns the registered value unchanged.
            return registered;
        }
    }
}
