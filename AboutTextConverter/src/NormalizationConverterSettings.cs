/*
 * Settings read by NormalizationConverter: the dictionary files to load and whether to skip
 * upper-casing and width conversion, plus each dictionary's path, kind, encoding, delimiter and
 * source and target columns.
 */
using System;
using System.Collections.Generic;

namespace AboutTextConverter
{
    /// <summary>
    /// NormalizationConverter用設定クラス
    /// </summary>
    public class NormalizationConverterSettings
    {
        public List<NormalizationDictionary> Dictionaries;

        public bool UpperAndWideSkipOption;
    }

    /// <summary>
    /// 正規化用辞書の設定クラス
    /// </summary>
    public class NormalizationDictionary
    {
        public NormalizationDictionaryType Type;

        public string Path;

        /// <summary>
        /// Zero-based column of the matched text; it defaults to the first column while TargetIndex
        /// defaults to the second.
        /// </summary>
        public int SourceIndex;

        public string Encoding = "shift_jis";

        public string Delimit = ",";

        public int TargetIndex = 1;
    }
}
