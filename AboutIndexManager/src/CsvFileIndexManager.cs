/*
 * Index manager whose output is a CSV file rather than a Lucene index. Load reads the CSV output
 * settings, CreateWriter hands them to CsvFileWriter, and CreateDocument returns list-backed
 * documents.
 */
using System;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>CSVファイル形式のインデックスを管理する機能を表現します。</summary>
    public class CsvFileIndexManager : SimpleIndexManager
    {
        /// <summary>設定情報を保存したファイルの名前</summary>
        private const string SETTING_FILE_NAME = "CsvFileIndexManager-Settings.txt";

        /// <summary>
        /// Set only by Load, so CreateWriter must not run before it. A null OutputSetting is
        /// accepted, because CsvFileWriter falls back to defaults.
        /// </summary>
        public CsvFileIndexManagerSettings Settings { get; protected set; }

        /// <summary>
        /// Runs the base load first, then reads the CSV settings through ConfigManager under the
        /// lower-cased file name.
        /// </summary>
        public override void Load(string path, AboutPlugin.IAboutConfigManager manager, IndexManagerSettings settings, string field)
        {
            // Config Load
            base.Load(path, manager, settings, field);

            // Confg File Load
            Settings = (CsvFileIndexManagerSettings)ConfigManager.Deserialize(typeof(CsvFileIndexManagerSettings), SETTING_FILE_NAME.ToLower());
        }

        /// <summary>
        /// インデックスのライターを作成して返します。
        /// </summary>
        /// <param name="create">既存のインデックスを使用する場合は false、新規にインデックスを作成する場合は true を指定します。</param>
        /// <returns>作成した IndexWriter を返します。</returns>
        public override IAboutWriter CreateWriter(bool create)
        {
            // create=true starts a new CSV file, and false appends to the existing one.
            return new CsvFileWriter(this, Settings.OutputSetting, create);
        }

        /// <summary>
        /// 新しい、空の文書を作成し返します。返された文書は、各フィールドを代入することによって再構成することができます。
        /// </summary>
        /// <returns>作成した Document を返します。</returns>
        public override IAboutDocument CreateDocument()
        {
            return new CsvFileDocument(this);
        }

    }
}
