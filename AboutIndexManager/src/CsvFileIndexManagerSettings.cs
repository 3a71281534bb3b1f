/*
 * Shape of the CSV settings file: output format options plus two path rules, one for the CSV file
 * and one for the folder that receives binary attachments.
 */
using AboutPlugin;

namespace AboutIndexManager
{
    public class CsvFileIndexManagerSettings
    {
        public CsvOutputSetting OutputSetting { get; set; }
    }

    public class CsvOutputSetting
    {
        /// <summary>
        /// Encoding name. When empty, CsvFileWriter uses utf-8.
        /// </summary>
        public string Encode { get; set; }
        /// <summary>
        /// When empty, "," is used. The literal texts \t and \s stand for tab and space.
        /// </summary>
        public string Delimiter { get; set; }
        public bool AddQuotes { get; set; }
        public bool AddHeader { get; set; }
        /// <summary>
        /// When true, a binary field's cell holds only its file name instead of its saved path.
        /// </summary>
        public bool BinaryFileWriteOnlyName { get; set; }

        public FileOutputRule BinaryFileOutputRule { get; set; }

        public FileOutputRule CsvFileOutputRule { get; set; }



    }

    public class FileOutputRule
    {
        /// <summary>
        /// A relative Path is resolved under the config home path.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Appended as written, so it must include the leading dot.
        /// </summary>
        public string Extension { get; set; }

        public FormatOptionEx FolderNaming { get; set; }

        public FormatOptionEx FileNaming { get; set; }
    }

    public class FormatOptionEx : AboutPlugin.FormatOption
    {
        /// <summary>
        /// Passed together with the inherited format options to StringFormatter.Format to build a
        /// folder or file name.
        /// </summary>
        public string Text { get; set; }
    }

}
