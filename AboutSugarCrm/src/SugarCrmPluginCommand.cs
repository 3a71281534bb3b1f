using System.ComponentModel;
using AboutPlugin;

namespace AboutSugarCrm
{
    /// <summary>
    /// A plug-in command that sends the documents of its application (those of the application's query, all of them
    /// without one) to SugarCRM through a SugarCrmIndexManager loaded with the command's settings.
    /// </summary>
    public class SugarCrmPluginCommand : IAboutPluginCommand
    {
        protected SugarCrmPluginCommandSettings m_settings;
        protected SugarCrmIndexManager m_indexManager;

        public SugarCrmPluginCommand(SugarCrmPluginCommandSettings settings, string appPath, IAboutConfigManager configManager)
        {
            m_settings = settings;
        }

        public string Name
        {
            get { return m_settings.Name; }
        }

        public void Load(string appPath, IAboutConfigManager configManager)
        {
            m_indexManager = new SugarCrmIndexManager(m_settings.SugarCrmIndexManagerSettings);
            m_indexManager.Load(appPath, configManager, m_settings.IndexManagerSettings, m_settings.DefaultField);
        }

        public void Exec(IAboutPlugin app, IAboutIndexManager indexManager, BackgroundWorker bw)
        {
            string query = app is IAboutPlugin2 ? ((IAboutPlugin2)app).QueryOption : null;
            IAboutResponse response = indexManager.CreateSearcher().Query(string.IsNullOrEmpty(query) ? "*:*" : query, null, false);
            IAboutWriter writer = m_indexManager.CreateWriter(false);
            try
            {
                int start = 0;
                while (start < response.NumFound)
                {
                    if (response.Documents.Count == 0) break;
                    foreach (IAboutDocument doc in response.Documents)
                    {
                        if (bw != null && bw.CancellationPending) return;
                        writer.AddDocument(doc);
                    }
                    start += response.Documents.Count;
                    if (start < response.NumFound) response.StartIndex = start;
                }
            }
            finally
            {
                writer.Close();
            }
        }
    }
}
