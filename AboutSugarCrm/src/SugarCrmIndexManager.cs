using System;
using AboutPlugin;
using AboutIndexManager;

namespace AboutSugarCrm
{
    /// <summary>
    /// sugarcrmindexmanager-settings.txt: the account and the module the documents are written to. The REST URL is the
    /// index manager settings' Path (…/service/v2/rest.php).
    /// </summary>
    public class SugarCrmIndexManagerSettings
    {
        public string User;
        public string Password;
        public string Module;
        /// <summary>Records keep the id the document gives them (undeleted when deleted, created under it when missing).</summary>
        public bool NewWithId;
    }

    /// <summary>
    /// Index manager whose writer sends each document to a SugarCRM module as an entry.
    /// </summary>
    public class SugarCrmIndexManager : SimpleIndexManager
    {
        private const string SETTING_FILE_NAME = "sugarcrmindexmanager-settings.txt";

        public SugarCrmSession SugarCrmSession { get; protected set; }
        public SugarCrmIndexManagerSettings Settings { get; protected set; }

        public SugarCrmIndexManager()
        {
        }

        /// <summary>With the settings given (a plug-in command's), Load reads no settings file.</summary>
        public SugarCrmIndexManager(SugarCrmIndexManagerSettings settings)
        {
            Settings = settings;
        }

        ~SugarCrmIndexManager()
        {
            if (this.SugarCrmSession != null)
            {
                this.SugarCrmSession.Dispose();
            }
        }

        public override void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field)
        {
            base.Load(path, manager, settings, field);
            if (Settings == null)
            {
                Settings = (SugarCrmIndexManagerSettings)ConfigManager.Deserialize(typeof(SugarCrmIndexManagerSettings), SETTING_FILE_NAME);
            }
            this.SugarCrmSession = new SugarCrmSession();
        }

        /// <summary>
        /// Logs in (nothing is sent while the session is held) and hands out the writer.
        /// </summary>
        public override IAboutWriter CreateWriter(bool create)
        {
            this.SugarCrmSession.Login(m_inexManagerSettings.Path, this.Settings.User, this.Settings.Password);
            return new SugarCrmWriter(this, create);
        }

        /// <summary>
        /// SugarCRM has no index folders or backups: the writer of CreateWriter(create) (the applications' indexing calls this one).
        /// </summary>
        public override IAboutWriter CreateWriter(bool create, string subFolder, string backupRoot)
        {
            return CreateWriter(create);
        }
    }
}
