/*
 * Extends the SugarCRM index manager so that the writers it creates can report failed record
 * writes to an optional status monitor. Load runs the base load and then reads an optional
 * settings file through the config manager. When that file names a StatusMonitor module, the
 * module is instantiated, opened when it has a config, and exposed through the StatusMonitor
 * property. SugarCrmWriterErrorStrict reads that property through IAboutStatusSource. CreateWriter
 * first prepares the shared session and then returns that writer bound to this manager.
 */
using System;
using System.Reflection;
using System.IO;
using AboutUtil;
using AboutPlugin;
using AboutIndexManager;
using AboutWinService;

namespace AboutSugarCrm
{
    /// <summary>
    /// Holds the plugin module that describes the status monitor. A missing settings file or a null
    /// StatusMonitor leaves the manager without a monitor.
    /// </summary>
    public class SugarCrmIndexManagerErrorStrictSettings
    {
        public PluginModule StatusMonitor { get; set; }
    } 

    public class SugarCrmIndexManagerErrorStrict : SugarCrmIndexManager, IAboutStatusSource
    {
        protected SugarCrmIndexManagerErrorStrictSettings m_ErrorStrictSettings;
        public override IAboutWriter CreateWriter(bool create)
        {
            // A session with no Id has not logged in, so it logs in with the index manager path
            // and credentials. Otherwise a count request is issued on the configured module and
            // its result is discarded.
            if (string.IsNullOrEmpty(SugarCrmSession.Id))
            {
                SugarCrmSession.Login(this.m_inexManagerSettings.Path, this.Settings.User, this.Settings.Password);
            }
            else
            {
                SugarCrmSession.GetEntriesCount(this.Settings.Module);
            }
            return new SugarCrmWriterErrorStrict(this, create);
        }
        private const string SETTING_FILE_NAME = "sugarcrmindexmanagerstrict-settings.txt";
        public IAboutStatusMonitor StatusMonitor { get; set; }
        public override void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field)
        {
            base.Load(path, manager, settings, field);
            if (this.ConfigManager.Exists(SugarCrmIndexManagerErrorStrict.SETTING_FILE_NAME))
            {
                this.m_ErrorStrictSettings = (SugarCrmIndexManagerErrorStrictSettings)this.ConfigManager.Deserialize(typeof(SugarCrmIndexManagerErrorStrictSettings), SugarCrmIndexManagerErrorStrict.SETTING_FILE_NAME);
                if (this.m_ErrorStrictSettings != null && this.m_ErrorStrictSettings.StatusMonitor != null)
                {
                    this.StatusMonitor = manager.CreateModuleInstance(this.m_ErrorStrictSettings.StatusMonitor) as IAboutStatusMonitor;
                    // If the created module does not implement IAboutStatusMonitor, the as cast
                    // yields null, so Load throws instead of running without the configured
                    // monitor.
                    if (this.StatusMonitor == null)
                    {
                        throw new Exception("ステータスモニターをインスタンス化することができません。");
                    }
                    // The module's Config names its StatusMonitorSettings file; a monitor without one is used unopened.
                    if (!string.IsNullOrEmpty(this.m_ErrorStrictSettings.StatusMonitor.Config))
                    {
                        this.StatusMonitor.OpenMonitor(manager, (StatusMonitorSettings)manager.Deserialize(typeof(StatusMonitorSettings), this.m_ErrorStrictSettings.StatusMonitor.Config));
                    }
                }
            }
        }
    }
}
