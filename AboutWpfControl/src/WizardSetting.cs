/*
 * Plain data classes with public members, some marked for XmlSerializer: search wizard settings
 * with nested result and duplicate-check field types derived from AboutWpf.NPFieldInfo, a service
 * endpoint with credentials, and the outcome of importing dropped files.
 */
using AboutPlugin;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutWpfControl
{
    public class HLCWizardSearchSetting
    {
        public string SearchDBName { get; set; }
        public string SearchDBViewName { get; set; }
        public string BoughtDBName { get; set; }

        public string IndexPath { get; set; }
        public bool DuplicationCheck { get; set; }
        public bool InsertData { get; set; }

        /// <summary>
        /// Each list entry is written under the element name HLCExtractionRule instead of the class
        /// name, so stored files must use that name.
        /// </summary>
        [XmlArrayItem("HLCExtractionRule")]
        public List<HLCExtractionLinkedRule> QuerySettings { get; set; }
        
        public class ResultField : AboutWpf.NPFieldInfo
        {
            /// <summary>
            /// These are public fields rather than properties; XmlSerializer writes them too.
            /// </summary>
            public bool IsKey;
            public bool NonDisplay;
        }

        /// <summary>
        /// Each ResultField entry is written under the element name NPFieldInfo.
        /// </summary>
        [XmlArrayItem("NPFieldInfo")]
        public List<HLCWizardSearchSetting.ResultField> ResultFields { get; set; }

        public class DuplicationCheckField : AboutWpf.NPFieldInfo
        {
            public int DisplayIndex { get; set; }
            public string DuplicatedValue { get; set; }
            public string UnDuplicatedValue { get; set; }
        }
        /// <summary>
        /// This is a single object, not a list, so only one field's duplicate-check settings are
        /// held.
        /// </summary>
        public HLCWizardSearchSetting.DuplicationCheckField DuplicationCheckedField { get; set; }
    }
    
    public class ServiceSetting
    {
        public string URL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
    
    #region ファイルのドロップ取込

    /// <summary>
    /// ファイルのドロップ取込の結果
    /// </summary>
    public class FileImportResult
    {
        public List<AboutPlugin.IAboutDocument> ImportDocs { get; set; }
        public bool CreateMode { get; set; }
        public List<string> UniqueLibraryFields { get; set; }
        public int ImportLimitCount { get; set; }
        public bool IsCancel { get; set; }

    }
    #endregion
}
