using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Text;
using AboutPlugin;

namespace AboutWinService
{
    public class MailAlertCommandSettings
    {
        /// <summary>Mail body template, relative to the command's folder.</summary>
        public string TemplatePath;
        /// <summary>Subject template; when empty, Subject is the subject.</summary>
        public string SubjectPath;
        public string Subject;
        public MailServerSettings Server;
    }

    public class MailServerSettings
    {
        public string Address;
        public string User;
        public string Password;
        public bool Ssl;
        public int Port = 25;
    }

    /// <summary>
    /// An alert command of the Windows service: AlertMonitor sends one mail whose subject and body are rendered
    /// from the templates (CreateAlertMessage), with the alert list as a zipped CSV when AttachAlertList is "true".
    /// </summary>
    public abstract class MailAlertCommand
    {
        protected IAboutWinServiceMain m_main;
        protected string m_path;
        protected MailAlertCommandSettings m_settings;
        protected string m_templatePath;
        /// <summary>Mails sent since the last reset: AlertMonitor sends nothing while it is above 0.</summary>
        protected int m_count;
        private IAboutConfigManager m_configManager;

        /// <summary>The settings of the command's folder (the path given to Load).</summary>
        public IAboutConfigManager ConfigManager
        {
            get
            {
                if (m_configManager == null) m_configManager = new SimpleConfigManager(m_path);
                return m_configManager;
            }
        }

        public virtual void Load(IAboutWinServiceMain main, string path)
        {
            m_main = main;
            m_path = path;
        }

        public virtual void AlertMonitor(IAboutMonitorItem item, List<MonitorAlertParam> parms)
        {
            if (m_count > 0) return;
            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(GetMonitorAlertValue(parms, "From"));
                foreach (string name in new[] { "To", "CC", "Bcc" })
                {
                    string addresses = GetMonitorAlertValue(parms, name);
                    if (string.IsNullOrEmpty(addresses)) continue;
                    (name == "To" ? mail.To : name == "CC" ? mail.CC : mail.Bcc).Add(addresses.Replace(';', ','));
                }
                string csvDirectory = null, csvPath = null, zipPath = null;
                if (GetMonitorAlertValue(parms, "AttachAlertList") == "true")
                {
                    Attachment attach = CreateAttachmentAlertList(item, parms, out csvDirectory, out csvPath, out zipPath);
                    if (attach != null) mail.Attachments.Add(attach);
                }
                mail.Subject = string.IsNullOrEmpty(m_settings.SubjectPath) ? m_settings.Subject : CreateAlertMessage(item, parms, m_settings.SubjectPath);
                mail.Body = CreateAlertMessage(item, parms, m_templatePath);
                mail.IsBodyHtml = false;

                using (SmtpClient smtp = new SmtpClient(m_settings.Server.Address, m_settings.Server.Port))
                {
                    if (!string.IsNullOrEmpty(m_settings.Server.User)) smtp.Credentials = new System.Net.NetworkCredential(m_settings.Server.User, m_settings.Server.Password);
                    smtp.EnableSsl = m_settings.Server.Ssl;
                    smtp.Send(mail);
                }
                if (csvDirectory != null)
                {
                    mail.Attachments.Dispose();
                    Directory.Delete(csvDirectory, true);
                }
            }
            m_count++;
        }

        /// <summary>The value of the first parameter with that name, or null.</summary>
        public string GetMonitorAlertValue(List<MonitorAlertParam> parms, string name)
        {
            MonitorAlertParam param = parms == null ? null : parms.Find(p => p.Name == name);
            return param == null ? null : param.Value;
        }

        /// <summary>Every key of every alert of the item, once each.</summary>
        public List<string> GetAlertsKeys(IAboutMonitorItem item)
        {
            return item.Filters.SelectMany(f => f.Alerts).SelectMany(a => a.Keys).Distinct().ToList();
        }

        /// <summary>The document's values in the order of the columns (all its fields when there are none).</summary>
        public List<string> DocumentConvertToList(IAboutDocument document, List<ColumnItem> columnItems)
        {
            if (columnItems == null) return document.Fields.Select(f => f.Value ?? "").ToList();
            return columnItems.Select(c => document.Get(c.Name) ?? "").ToList();
        }

        protected abstract string CreateAlertMessage(IAboutMonitorItem item, List<MonitorAlertParam> parms, string path);

        /// <summary>
        /// The documents of the item's filters (at most "Rows" of each, 1000 when unset) as a CSV file, zipped;
        /// csvDirectory holds both files.
        /// </summary>
        protected virtual Attachment CreateAttachmentAlertList(IAboutMonitorItem item, List<MonitorAlertParam> parms, out string csvDirectory, out string csvPath, out string zipPath)
        {
            int rows;
            if (!int.TryParse(GetMonitorAlertValue(parms, "Rows"), out rows)) rows = 1000;
            csvDirectory = Path.Combine(Path.GetTempPath(), "alert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(csvDirectory);
            csvPath = Path.Combine(csvDirectory, item.Name + ".csv");
            zipPath = Path.Combine(csvDirectory, item.Name + ".zip");
            StringBuilder csv = new StringBuilder();
            foreach (IAboutMonitorLeafNode filter in item.Filters)
                foreach (List<string> row in GetDocumentsList(filter, null, rows))
                    csv.AppendLine(string.Join(",", row.Select(v => "\"" + v.Replace("\"", "\"\"") + "\"")));
            File.WriteAllText(csvPath, csv.ToString(), Encoding.UTF8);
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                zip.CreateEntryFromFile(csvPath, Path.GetFileName(csvPath));
            return new Attachment(zipPath);
        }

        /// <summary>Up to rows documents of the node's alerts, each as its list of values.</summary>
        protected virtual List<List<string>> GetDocumentsList(IAboutMonitorNode item, List<ColumnItem> columnItems, int rows)
        {
            IEnumerable<IAboutMonitorAlertLog> alerts = item is IAboutMonitorLeafNode leaf ? leaf.Alerts : item is IAboutMonitorBranchNode branch ? branch.Alerts : Enumerable.Empty<IAboutMonitorAlertLog>();
            return alerts.SelectMany(a => a.Keys.SelectMany(a.GetDocuments)).Take(rows).Select(d => DocumentConvertToList(d, columnItems)).ToList();
        }
    }
}
