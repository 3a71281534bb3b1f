/*
 * Holds a request version's CSV column positions and reads them from version settings:
 * ColumnNumbersReader starts from defaults and overrides them with matching entries.
 * IndexFilterSettings names the date field that an index filter compares.
 */
using System.Collections.Generic;

namespace AboutApplication
{
    /// <summary>
    /// 依頼 CSV の列番号 (表面画像、裏面画像、名刺分割の指定)
    /// </summary>
    public class ColumnNumbers
    {
        public int UppersideColumnNumber { get; set; }
        public int UndersideColumnNumber { get; set; }
        public int DevideoptionColumnNumber { get; set; }
    }

    /// <summary>
    /// 依頼バージョンの列番号を読む: 既定は 1 列目が表面、2 列目が裏面、3 列目が分割の指定。
    /// VersionVariables のうち Version が RequestVersion のもので、Key が列番号の名前のものはその値にする。
    /// </summary>
    public class ColumnNumbersReader
    {
        public string RequestVersion { get; set; }

        public ColumnNumbers ReadColumnNumbers(List<VersionValue> versionValues)
        {
            ColumnNumbers result = new ColumnNumbers { UppersideColumnNumber = 1, UndersideColumnNumber = 2, DevideoptionColumnNumber = 3 };
            // A null list leaves the defaults. An entry counts only if its Version equals
            // RequestVersion (null is treated as empty) and its Value parses as an integer.
            // Unknown keys are ignored, and a later entry for the same key wins, e.g.
            // UndersideColumnNumber "4" then "5" gives 5.
            foreach (VersionValue value in versionValues ?? new List<VersionValue>())
            {
                int number;
                if (value.Version != (RequestVersion ?? string.Empty) || !int.TryParse(value.Value, out number))
                {
                    continue;
                }
                switch (value.Key)
                {
                    case "UppersideColumnNumber": result.UppersideColumnNumber = number; break;
                    case "UndersideColumnNumber": result.UndersideColumnNumber = number; break;
                    case "DevideoptionColumnNumber": result.DevideoptionColumnNumber = number; break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// indexfilter-settings.txt: 比較する日付 (yyyyMMdd HHmmss) のフィールド名
    /// </summary>
    public class IndexFilterSettings
    {
        public string FieldName { get; set; }
    }
}
