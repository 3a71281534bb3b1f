/*
 * Copies per-request additional data from an XML file into the document being indexed. LoadPlugin
 * keeps the config and index managers and deserializes the module's settings, leaving them null
 * when the config file is absent. ConvertText reads the request id from a document field, builds
 * the path to AdditionalData.xml and reads its Version element. Only for version 1 does it
 * deserialize the whole list and add each named value as a stored, analyzed field the document
 * does not yet hold with a value. When the index manager is the SugarCrm one, each added name is
 * also registered in its field settings.
 */
using System;
using System.Reflection;
using AboutPlugin;
using AboutTextMining.Analyzers;
using AboutUtil;
using System.Xml.Serialization;
using System.Xml;
using AboutWpfControl;
using HotProfile.MeishiCenter.Request.Data;

namespace AboutTextConverter
{
    /// <summary>
    /// 名刺追加情報用コンバータ
    /// </summary>
    public class MeishiAdditionalDataConverter : ITextConverter
    {
        private IAboutIndexManager m_indexManager;
        /// <summary>
        /// Null when the module's config file was missing; ConvertText then builds a fresh default
        /// settings object on every call.
        /// </summary>
        private MeishiAdditionalDataSetting m_setting;
		private IAboutConfigManager m_configManager;

		public void LoadPlugin(
				PluginModule module,
				IAboutConfigManager configManager,
				IAboutIndexManager indexManager)
		{
			m_configManager = configManager;
            m_indexManager = indexManager;

            if (configManager.Exists(module.Config))
            {
                m_setting = (MeishiAdditionalDataSetting)configManager.Deserialize(typeof(MeishiAdditionalDataSetting), module.Config);
            }
            else
            {
                LogWriter.Write(
                    LogLevel.Warn,
                    string.Format("設定ファイル{0}が見つかりません。初期設定で動作します。", module.Config),
                    string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));

                m_setting = null;
            }
        }

        /// <summary>
        /// Adds the additional data of the document's request (AdditionalData.xml in the folder named by the
        /// request id under TempPath, or under FileBaseFolder with FromFileOption) to the document; text is left as it is.
        /// </summary>
        public bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match)
        {
            var setting = m_setting ?? new MeishiAdditionalDataSetting();
            var requestId = doc.Get(setting.RequestIdField);
            // No request id means there is no folder to look in, so the document is left untouched
            // and false is returned.
            if (string.IsNullOrEmpty(requestId)) return false;

            // FromFileOption switches the base folder from TempPath to FileBaseFolder; a null
            // folder counts as empty, so request id "R1" then gives a relative path of R1 and
            // AdditionalData.xml.
            var folder = setting.FromFileOption ? setting.FileBaseFolder : setting.TempPath;
            var path = System.IO.Path.Combine(folder ?? "", requestId, "AdditionalData.xml");
            if (!m_configManager.Exists(path)) return false;

            // The version is read first because fields are set only for version 1; the result is
            // true only for that version, whether or not any field was actually added.
            var version = GetVersionFromAdditinalDataXmlFile(path);
            SetNewDocumentFields(doc, path, version);
            return version == 1;
        }

        #region Optional Method

        /// <summary>
        /// プラグインのパスから追加情報ファイルのバージョンを取得します。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private int GetVersionFromAdditinalDataXmlFile( string path )
        {
            var doc = new XmlDocument();
            using( var st = m_configManager.GetInputStream(path) )
            {
                // A null stream yields version 0, which makes the caller skip the file.
                if(st == null ) return 0;

                doc.Load( st );
            }

            // The version must be the Version child of the root BusinessCardAdditionalDataList
            // element; a missing node or non-integer text gives 0.
            var nVersion = doc.SelectSingleNode( "/BusinessCardAdditionalDataList/Version" );
            if( nVersion == null ) return 0;

            int verValue;
            if( int.TryParse( nVersion.InnerText, out verValue) )
                return verValue;
            else
                return 0;
        }
		
		private void SetNewDocumentFields(IAboutDocument doc, string path, int version)
		{
            if( version == 1 )
            {
					var dataListNew = (BusinessCardAdditionalDataList)m_configManager.Deserialize( typeof( BusinessCardAdditionalDataList ), path );
                    if( dataListNew is BusinessCardAdditionalDataList == false )
                    {
                        LogWriter.Write( LogLevel.Warn, "名刺追加情報が変換できません。",
                            MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                            MethodBase.GetCurrentMethod().Name );
                        return;
                    }

                    // An absent or empty Data list is logged as a warning and leaves the document
                    // unchanged.
                    if( dataListNew.Data == null ||
                        dataListNew.Data.Count == 0 )
                    {
                        LogWriter.Write( LogLevel.Warn, "名刺追加情報がありません。",
                            MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                            MethodBase.GetCurrentMethod().Name );
                        return;
                    }

                    foreach( var additionalData in dataListNew.Data )
                    {
                        var fld = doc.GetFields( additionalData.Name );
                        // A value is added only when the document lacks the field or its first
                        // occurrence is empty, so existing non-empty values are never overwritten.
                        if( fld == null ||
                            fld.Count == 0 ||
                            string.IsNullOrEmpty( fld[ 0 ].Value ) )
                        {
                            doc.Add( m_indexManager.CreateField( additionalData.Name,
                                additionalData.Value,
                                DocumentField.FieldStore.YES,
                                DocumentField.FieldIndex.ANALYZED ) );
							
						    // add fields
						    if( m_indexManager is AboutSugarCrm.SugarCrmIndexManager )
						    {
						    	var SugarCrmManager = m_indexManager as AboutSugarCrm.SugarCrmIndexManager;
						    	// Looks up the SugarCrm field mapping by source name; a missing
						    	// mapping is added with its name equal to the source, and an
						    	// existing one is renamed to that same name.
						    	var fieldSetting = SugarCrmManager.IndexManagerSettings.FieldSettings.Fields.Find( s => s.Source == additionalData.Name );
						    	if( fieldSetting == null  )
							    {
							     	SugarCrmManager.IndexManagerSettings.FieldSettings.Fields.Add(   // null なら addして
						                   new AboutPlugin.DocumentField()
						    			   {
						                       Source = additionalData.Name,
						                       Name = additionalData.Name,
						                   }
						                );
									}
							    	else
							    	{
							    		fieldSetting.Name = additionalData.Name;
							    	}
						    	// end add fields
						    }
						}
                        
                    }
            }
        }
        #endregion //Optional Method

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release.
        /// </summary>
        public void UnloadPlugin()
        {
        }
    }
}
