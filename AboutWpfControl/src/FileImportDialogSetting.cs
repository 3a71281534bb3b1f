/*
 * Serializable settings for a file import dialog: the column list, file-to-library column mappings
 * grouped under titles, a flag for saving those mappings, the import method options and an import
 * count limit.
 */
using AboutWpf.Models;
using AboutWpf.Utilities;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutWpfControl
{
    public class FileImportDialogSetting
    {
        public List<AboutPlugin.ColumnItem> Columns { get; set; }
        public List<FileImportColumnMappingSetting> ColumnMappingSettings { get; set; }
        public bool IsSavingColumnMapping { get; set; }

        public FileImportMethodSetting ImportMethodSetting { get; set; }

        public int ImportLimitCount { get; set; }

    }


    public class FileImportMethodSetting
    {
        public bool IsDefaultImportMethodUpdating { get; set; }
        /// <summary>
        /// XmlSerializer writes each list entry as a Field element.
        /// </summary>
        [XmlArrayItem("Field")]
        public List<string> UniqueLibraryFields { get; set; }

    }

    public class FileImportColumnMappingSetting
    {
        public string Title { get; set; }
        public List<FileImportColumnMapping> Mappings { get; set; }
    }

    /// <summary>
    /// One pairing of a column name in the imported file with a library column name.
    /// </summary>
    public class FileImportColumnMapping
    {
        public string FileColumn { get; set; }
        public string LibraryColumn { get; set; }
    }
}
