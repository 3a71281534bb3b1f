/*
 * Copies fields from an OCR result row into the dictionary sent to a registration API, keyed by
 * fixed column names. The constructor builds a fixed table of row positions and column names.
 * SetOCRData walks that table and joins the selected cells with a full-width space. It passes the
 * prefecture cell through PrefectureIdConverter, then adds, replaces or removes each key in the
 * caller's dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace AboutApplication
{
    public class OcrResultFiller
    {
        const string separator = "　" ; // 全角スペース

        OcrResultIndex[] indexes;

        public OcrResultFiller()
        {
            // Row positions 0, 6, 8 and 15 are not mapped to any column. Each ColumName appears
            // once, so the order of entries does not change the result.
            this.indexes = new OcrResultIndex[] {
                new OcrResultIndex()
                {
                    Index = new int[]{  1},
                    ColumName = "family_name"
                }, // 苗字
                new OcrResultIndex()
                {
                    Index = new int[]{  2},
                    ColumName = "first_name"
                }, // 名前
                new OcrResultIndex()
                {
                    Index = new int[]{  3},
                    ColumName = "family_name_kana"
                }, // 苗字カナ
                new OcrResultIndex()
                {
                    Index = new int[]{  4},
                    ColumName = "first_name_kana"
                }, // 名前カナ
                new OcrResultIndex()
                {
                    Index = new int[]{  5},
                    ColumName = "client_name"
                }, // 取引先
                new OcrResultIndex()
                {
                    Index = new int[]{  7},
                    ColumName = "organization_name"
                }, // 組織名
                new OcrResultIndex()
                {
                    Index = new int[]{  9},
                    ColumName = "post"
                }, // 肩書き
                new OcrResultIndex()
                {
                    Index = new int[]{ 10},
                    ColumName = "zip"
                }, // 郵便番号
                new OcrResultIndex()
                {
                    Index = new int[]{ 11},
                    ColumName = "pref_id",
                    PrefectureIdConverter = new PrefectureIdConverter()
                }, // 都道府県
                new OcrResultIndex()
                {
                    Index = new int[]{ 12, 13},
                    ColumName = "address"
                }, // 住所
                new OcrResultIndex()
                {
                    Index = new int[]{ 14},
                    ColumName = "tel"
                }, // TEL
                new OcrResultIndex()
                {
                    Index = new int[]{16},
                    ColumName = "fax"
                }, // FAX
                new OcrResultIndex()
                {
                    Index = new int[]{ 17},
                    ColumName = "mobile_tel"
                }, // 携帯番号
                new OcrResultIndex()
                {
                    Index = new int[]{ 18},
                    ColumName = "email"
                }, // email
                new OcrResultIndex()
                {
                    Index = new int[]{ 19},
                    ColumName = "url"
                }, // url

            };

        }

        /// <summary>
        /// OCR結果値を、登録用API指定Dictionaryにいれてゆく
        /// </summary>
        /// <param name="setData"></param>
        /// <param name="row"></param>
        public void SetOCRData(Dictionary<string, object> setData, string[] row)
        {
            foreach (var item in indexes)
            {
                // Only Index[0] and the count of Index are read: {12, 13} takes two cells starting
                // at 12, giving row[12], a full-width space, then row[13]. A row too short for an
                // entry yields fewer cells, or an empty string when none remain, so Join never
                // produces null here. The row itself must not be null.
                var setValue = string.Join(separator, row.Skip(item.Index[0]).Take(item.Index.Length)); // 値をセット
                if (item.PrefectureIdConverter != null)
                {
                    // 都道府県のIDをつける
                    setValue = item.PrefectureIdConverter.Convert(setValue);
                }
                // setValue can be null only when the converter returns null, and then any existing
                // key is removed rather than set. Keys in setData that are not in the table are
                // never touched.
                if (setValue == null)
                {
                    // nullだったら削除
                    if (setData.ContainsKey(item.ColumName)) { setData.Remove(item.ColumName); }
                }
                else if (!setData.ContainsKey(item.ColumName))
                {
                    // 項目有無確認
                    setData.Add(item.ColumName, setValue);
                }
                else
                {
                    setData[item.ColumName] = setValue;
                }
            }
        }


        /// <summary>
        /// One mapping entry: Index gives the start position and cell count, and ColumName the
        /// dictionary key. PrefectureIdConverter, when set, post-processes the joined value.
        /// </summary>
        private class OcrResultIndex
        {
            public int[] Index { get; set; }
            public string ColumName { get; set; }
            public PrefectureIdConverter PrefectureIdConverter { get; set; }
        }


    }
}
