// Stand-in for the AboutTextMining analyzers, which wrap the MeCab morphological analyzer and the CaboCha dependency
// parser (native engines that can't be had here). Each analyzer here is a plain dictionary look-up instead: it reads the
// words its dictionary file lists and reports, per category, the listed words that occur in the text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AboutPlugin;

namespace AboutTextMining
{
    /// <summary>Stand-in for the MeCab/CaboCha word splitter configuration (no engine options are read).</summary>
    public class WordSplitterConfiguration
    {
    }
}

namespace AboutTextMining.Analyzers
{
    /// <summary>
    /// Stand-in analyzer: the dictionary file (UTF-8, read through ConfigManager) lists one word a line as
    /// "category&lt;TAB&gt;word" ('#' starts a comment). GetAnalyzedValues scans the text left to right, takes the longest
    /// listed word at each position and returns category -> words found, in text order; categories without a hit are absent.
    /// </summary>
    public abstract class DictionaryLookupAnalyzer
    {
        private readonly Dictionary<string, List<string>> m_categories = new Dictionary<string, List<string>>();
        private int m_maxWordLength;

        public IAboutConfigManager ConfigManager { get; set; }

        public string DictionaryFileName { get; set; }

        protected virtual string DictionaryPath
        {
            get { return DictionaryFileName; }
        }

        /// <summary>Reads the dictionary file; FileNotFoundException when the config manager has no such file.</summary>
        public virtual void Initialize()
        {
            m_categories.Clear();
            m_maxWordLength = 0;
            using (var stream = ConfigManager.GetInputStream(DictionaryPath))
            {
                if (stream == null) throw new FileNotFoundException("辞書ファイルが見つかりません。", DictionaryPath);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                        var columns = line.Split('\t');
                        if (columns.Length < 2 || columns[1].Length == 0) continue;
                        List<string> categories;
                        if (!m_categories.TryGetValue(columns[1], out categories))
                            m_categories.Add(columns[1], categories = new List<string>());
                        categories.Add(columns[0]);
                        m_maxWordLength = Math.Max(m_maxWordLength, columns[1].Length);
                    }
                }
            }
        }

        public virtual Dictionary<string, List<string>> GetAnalyzedValues(string text)
        {
            var values = new Dictionary<string, List<string>>();
            if (string.IsNullOrEmpty(text)) return values;
            int i = 0;
            while (i < text.Length)
            {
                int length = Math.Min(m_maxWordLength, text.Length - i);
                List<string> categories = null;
                for (; length > 0; length--)
                    if (m_categories.TryGetValue(text.Substring(i, length), out categories)) break;
                if (length == 0) { i++; continue; }

                foreach (var category in categories)
                {
                    List<string> words;
                    if (!values.TryGetValue(category, out words)) values.Add(category, words = new List<string>());
                    words.Add(text.Substring(i, length));
                }
                i += length;
            }
            return values;
        }
    }

    /// <summary>Stand-in for the dictionary extraction analyzer: the dictionary file lies in DictionaryFolder.</summary>
    public class ExtractionAnalyzer : DictionaryLookupAnalyzer
    {
        public string DictionaryFolder { get; set; }

        protected override string DictionaryPath
        {
            get { return string.IsNullOrEmpty(DictionaryFolder) ? DictionaryFileName : Path.Combine(DictionaryFolder, DictionaryFileName); }
        }
    }

    /// <summary>Stand-in for the MeCab word splitter.</summary>
    public class SplitWordsAnalyzer : DictionaryLookupAnalyzer
    {
    }

    /// <summary>Stand-in for the CaboCha-based intention ("mind") analyzer.</summary>
    public class MindAnalyzer : DictionaryLookupAnalyzer
    {
    }

    /// <summary>Stand-in for the CaboCha dependency-parsing analyzer.</summary>
    public class DependencyParsingAnalyzer : DictionaryLookupAnalyzer
    {
    }

    /// <summary>Stand-in for the shared CaboCha engine: it only remembers that it was initialized and with which options.</summary>
    public static class CabochaStaticAnalyzer
    {
        private static string s_arguments;

        public static bool IsInitilaized()
        {
            return s_arguments != null;
        }

        public static void Initialize(string arguments)
        {
            s_arguments = arguments ?? "";
        }
    }
}
