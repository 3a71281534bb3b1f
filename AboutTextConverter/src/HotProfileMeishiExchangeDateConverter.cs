/*
 * Rewrites a business card's exchange date from a handwritten note. When a document's flag field
 * reads true, the note text is normalized to yyyy/MM/dd and stored in the exchange-date field,
 * replacing any earlier value. LoadPlugin loads the optional settings file and fills in a default
 * name for each field name left empty, and ConvertText relies on those names.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using AboutPlugin;

namespace AboutTextConverter
{
    public class HotProfileMeishiExchangeDateConverterSettings
    {
        public string HandWrittenToExchangeDateFieldName { get; set; }
        public string DirectNoteFieldName { get; set; }
        public string CardExchangeDateFieldName { get; set; }
    }

    public class HotProfileMeishiExchangeDateConverterException : Exception
    {
        private const string MESSAGE_FORMAT = "手書きメモの日付書式が不正です。 {0}";
        /// <summary>
        /// The message embeds the inner exception's message, and the original exception is kept as
        /// InnerException.
        /// </summary>
        public HotProfileMeishiExchangeDateConverterException(Exception innerException)
            :base(string.Format(MESSAGE_FORMAT, innerException.Message), innerException){}
    }

    public class HotProfileMeishiExchangeDateConverter : ITextConverter
    {
        private HotProfileMeishiExchangeDateConverterSettings m_settings;
        private IAboutIndexManager m_indexManager;

        private const string NORMALIZED_DATE_FORMAT = "yyyy/MM/dd";


        public void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager)
        {
            m_indexManager = indexManager;
            // A missing settings file is not an error. Any field name left empty gets its default:
            // HandwrittenToExchangeDate, Description or CardExchangeDate.
            if (!String.IsNullOrEmpty(module.Config)
                && configManager.Exists(module.Config))
            {
                m_settings = configManager.Deserialize(
                    typeof (HotProfileMeishiExchangeDateConverterSettings),
                    module.Config) as HotProfileMeishiExchangeDateConverterSettings;
            }

            if (m_settings == null)
            {
                m_settings = new HotProfileMeishiExchangeDateConverterSettings();
            }

            if (String.IsNullOrEmpty(m_settings.HandWrittenToExchangeDateFieldName))
            {
                m_settings.HandWrittenToExchangeDateFieldName = "HandwrittenToExchangeDate";
            }

            if (String.IsNullOrEmpty(m_settings.DirectNoteFieldName))
            {
                m_settings.DirectNoteFieldName = "Description";
            }

            if (String.IsNullOrEmpty(m_settings.CardExchangeDateFieldName))
            {
                m_settings.CardExchangeDateFieldName = "CardExchangeDate";
            }
        }

        /// <summary>
        /// After normalization, a note must be a four-digit year followed by month and day, with or
        /// without leading zeros, separated either by slashes or by 年, 月 and 日.
        /// </summary>
        private static readonly string[] SupportDateFormats = new []
            {
                "yyyy/MM/dd",
                "yyyy/MM/d",
                "yyyy/M/dd",
                "yyyy/M/d",
                "yyyy年MM月dd日",
                "yyyy年MM月d日",
                "yyyy年M月dd日",
                "yyyy年M月d日"
            };

        public bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text,
                             ref bool match)
        {
            bool handWritten;
            // Boolean.TryParse accepts only true or false, ignoring case and surrounding
            // whitespace. A flag such as 1, an empty value or a missing field ends the method with
            // false and leaves the document unchanged.
            if (!Boolean.TryParse(doc.Get(m_settings.HandWrittenToExchangeDateFieldName), out handWritten)
                || !handWritten)
            {
                return false;
            }

            var note = doc.Get(m_settings.DirectNoteFieldName);
            if (String.IsNullOrEmpty(note))
            {
                return false;
            }

            String value;
            try
            {
                // A note that matches none of the formats throws here, and the wrapped exception
                // reaches the caller instead of a false result. match is set only after successful
                // parsing.
                value = Normalize(note);
                match = true;
            }
            catch (Exception e)
            {
                throw new HotProfileMeishiExchangeDateConverterException(e);
            }

            // Every field with the target name is removed first, so exactly one exchange-date
            // field remains after the add.
            doc.Fields.RemoveAll(field => field.Name == m_settings.CardExchangeDateFieldName);
            doc.Fields.Add(m_indexManager.CreateField(
                m_settings.CardExchangeDateFieldName, 
                value, 
                DocumentField.FieldStore.YES, 
                DocumentField.FieldIndex.Tokenized));

            return true;
        }

        /// <summary>
        /// Clears both references; ConvertText needs LoadPlugin to run again afterwards.
        /// </summary>
        public void UnloadPlugin()
        {
            m_indexManager = null;
            m_settings = null;
        }

        private static string Normalize(string text)
        {
            // Whitespace, including full-width spaces, is removed, and StrConv Narrow turns
            // full-width digits and slashes into half-width ones, so a note typed in full-width
            // characters can still match. ParseExact must consume the whole string, so any extra
            // text in the note makes it fail.
            string value = Regex.Replace(text, @"\s", String.Empty);

            //半角数字にする
            value = Strings.StrConv(value, VbStrConv.Narrow);

            //日付チェック
            return DateTime.ParseExact(value, SupportDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString(NORMALIZED_DATE_FORMAT);
        }
    }
}
