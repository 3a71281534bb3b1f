/*
 * Normalizes text using delimited dictionary files listed in the settings. LoadPlugin deserializes
 * the settings, defaulting the file name when the module gives none, and feeds each dictionary
 * stream to CreateDictionary. That builds three shared structures: one regex alternation of
 * strings to delete, a map from replacement text to an alternation of its sources, and a map from
 * canonical value to its exact-match variants. ConvertText applies them in a fixed order: optional
 * upper-casing and width conversion, deletion, every replacement, then the first whole-text change
 * match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using AboutIndexManager;
using AboutPlugin;
using AboutTextMining.Analyzers;
using AboutTextConverter.Util;

namespace AboutTextConverter
{
    /// <summary>
    /// 言語処理用コンバータ
    /// </summary>
    public class NormalizationConverter : ITextConverter
    {
        /// <summary>
        /// Key is the text written in; value is a regex alternation of the sources it replaces,
        /// e.g. rows (A,X) and (B,X) with source column 0 and target column 1 give X mapped to
        /// "A|B".
        /// </summary>
        protected Dictionary<string, string> m_replaceDic;
        /// <summary>
        /// Key is the canonical value; value lists the whole texts that are changed into it.
        /// </summary>
        protected Dictionary<string, List<string>> m_changeDic;
        protected NormalizationConverterSettings m_settings;
        protected TwoByteConvertUtil m_twoByteConvertUtil;
        /// <summary>
        /// Delete entries are joined into one regex alternation; dictionary values are used as
        /// regex patterns, so metacharacters in them take effect.
        /// </summary>
        protected string m_deleteString = "";
        
        public void LoadPlugin(
            PluginModule module, 
            IAboutConfigManager configManager, 
            IAboutIndexManager indexManager)
        {
            string settingPath = string.IsNullOrEmpty(module.Config)
                ? "normalizationconverter_settings.txt" 
                : module.Config;
            m_settings = (NormalizationConverterSettings)configManager.Deserialize(typeof(NormalizationConverterSettings), settingPath);
            m_replaceDic = new Dictionary<string, string>();
            m_changeDic = new Dictionary<string, List<string>>();
            m_twoByteConvertUtil = new TwoByteConvertUtil(null);

            // All dictionaries accumulate into the same fields, so later files extend earlier
            // entries rather than replace them.
            foreach (var dicSetting in m_settings.Dictionaries)
            {
                using (var stream = configManager.GetInputStream(dicSetting.Path))
                {
                    CreateDictionary(stream, dicSetting);
                }
            }
        }

		protected void CreateDictionary(Stream st, NormalizationDictionary dic)
        {
			// indexMax is the larger of the two columns; Replace and Change rows need more fields
			// than that, and shorter rows are skipped.
			int indexMax = (dic.SourceIndex > dic.TargetIndex) ? dic.SourceIndex : dic.TargetIndex;
									
            var delims = new string[] { dic.Delimit };
			using (var csvdata = new Microsoft.VisualBasic.FileIO.TextFieldParser(st, System.Text.Encoding.GetEncoding(dic.Encoding)))
			{
                csvdata.SetDelimiters(delims);
                csvdata.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                // Whitespace is kept as part of entries, so spaces can themselves be deleted or
                // replaced.
                csvdata.TrimWhiteSpace = false;
				
                string[] record;
				while ((record = csvdata.ReadFields()) != null)
                {
                    if (record.Length == 0) continue;

                    if (dic.Type == NormalizationDictionaryType.Delete)
                    {
                        if (string.IsNullOrEmpty(m_deleteString))
                        {
                            m_deleteString = record[dic.SourceIndex];
                        }
                        else
                        {
                            m_deleteString += "|";
                            m_deleteString += record[dic.SourceIndex];
                        }
					}
					else if (dic.Type == NormalizationDictionaryType.Replace)
                    {
                        if (record.Length > indexMax)
                        {
                            if (!m_replaceDic.ContainsKey(record[dic.TargetIndex]))
                            {
                                m_replaceDic.Add(record[dic.TargetIndex], record[dic.SourceIndex]);
                            }
                            else
                            {
                                // A repeated target appends its source to the existing alternation
                                // instead of overwriting it.
                                m_replaceDic[record[dic.TargetIndex]] = 
                                    m_replaceDic[record[dic.TargetIndex]] + "|" + record[dic.SourceIndex];
                            }
                        }
					}
					else if (dic.Type == NormalizationDictionaryType.Change)
                    {
						if( record.Length > indexMax )
						{
                            if (!m_changeDic.ContainsKey(record[dic.TargetIndex]))
                            {
                                m_changeDic.Add(record[dic.TargetIndex], new List<string>());
                            }
                            m_changeDic[record[dic.TargetIndex]].Add(record[dic.SourceIndex]);
						}
                    }
                }
			}
        }

        public bool ConvertText( IAboutDocument doc,
                                     string type,
                                     string subType,
                                     FormatInfo fi,
                                     ref string text,
                                     ref bool match )
        {
            bool res = false;
            string beforeTxt = text ?? string.Empty;
            string transTxt = beforeTxt;

            // Upper-casing and width conversion run before the dictionaries, so unless
            // UpperAndWideSkipOption is set only entries written in the converted form can match.
            if (!m_settings.UpperAndWideSkipOption)
            {
                transTxt = transTxt.ToUpper();
                transTxt = m_twoByteConvertUtil.Convert(transTxt);
            }

            if (!string.IsNullOrEmpty(m_deleteString))
            {
                transTxt = Regex.Replace(transTxt, m_deleteString, "");
            }

            // Replacements run one after another on the running result, so the output of one can
            // be matched by a later one.
            foreach (var pair in m_replaceDic)
            {
                transTxt = Regex.Replace(transTxt, pair.Value, pair.Key);
            }

            foreach (var pair in m_changeDic)
            {
                // Change compares the whole text, not substrings, and stops at the first canonical
                // key whose list contains it.
                if (pair.Value.Exists(T => string.Compare(T, transTxt) == 0))
                {
                    transTxt = pair.Key;
                    break;
                }
            }

            text = transTxt;
            // Always false; callers see the result only through text.
            return res;
        }

        public void UnloadPlugin()
        {
        }
	}
}
