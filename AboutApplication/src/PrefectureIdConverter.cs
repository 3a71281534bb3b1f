/*
 * Maps a prefecture name to its one-based position in s_prefectures, returned as a string ID.
 */
using System;

namespace AboutApplication
{
    /// <summary>
    /// 都道府県名を HOT Profile の都道府県 ID (JIS の都道府県コード 1～47) にする
    /// </summary>
    public class PrefectureIdConverter
    {
        private static readonly string[] s_prefectures =
        {
            "北海道", "青森県", "岩手県", "宮城県", "秋田県", "山形県", "福島県", "茨城県", "栃木県", "群馬県",
            "埼玉県", "千葉県", "東京都", "神奈川県", "新潟県", "富山県", "石川県", "福井県", "山梨県", "長野県",
            "岐阜県", "静岡県", "愛知県", "三重県", "滋賀県", "京都府", "大阪府", "兵庫県", "奈良県", "和歌山県",
            "鳥取県", "島根県", "岡山県", "広島県", "山口県", "徳島県", "香川県", "愛媛県", "高知県", "福岡県",
            "佐賀県", "長崎県", "熊本県", "大分県", "宮崎県", "鹿児島県", "沖縄県",
        };

        /// <summary>
        /// 都道府県名 (「都」「府」「県」は省略可) の ID。都道府県名でなければ null
        /// </summary>
        public string Convert(string name)
        {
            string value = (name ?? string.Empty).Trim();
            if (value.Length == 0)
            {
                return null;
            }
            // Each entry matches either in full or without its last character, so "東京都" and "東京"
            // both give "13" (index 12 + 1). 北海道 matches only in full, so "北海" gives null. Input
            // is trimmed, and a blank or unknown name gives null.
            int index = Array.FindIndex(s_prefectures, p => p == value || (p != "北海道" && p.Substring(0, p.Length - 1) == value));
            return index < 0 ? null : (index + 1).ToString();
        }
    }
}
