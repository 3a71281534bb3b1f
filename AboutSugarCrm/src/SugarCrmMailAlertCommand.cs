/*
 * Sends monitor alert mail per SugarCRM user, so that each user gets a separate mail and results
 * are never combined across users. Load reads the settings, checks that the template exists and
 * logs in a session, which is then reused for every user lookup. The public AlertMonitor walks
 * every key of every alert of every filter and looks each key up in the users module. For each
 * match it builds its own parameter list with the user's mail address in To, plus userName and
 * Key, and passes it to the base alert routine through the protected overload. The Key parameter
 * is what CreateAlertMessage, CreateAttachmentAlertList and, through m_activeUser,
 * GetDocumentsList use to narrow the alert documents to that one user. AlertMonitor2 builds, sends
 * and cleans up an SMTP mail, and it skips sending while m_count is positive.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Threading;
using System.Web;
using AboutUtil;
using AboutPlugin;
using AboutWinService;
using Commons.Collections;
using NVelocity;
using NVelocity.App;
using NVelocity.Context;
using System.Collections.Generic;

namespace AboutSugarCrm
{
    /// <summary>
    /// Adds three things to the base mail settings: the users module used for lookups, optional
    /// debug overrides, and whether alert keys are record ids or names.
    /// </summary>
    public class SugarCrmMailAlertCommandSettings : MailAlertCommandSettings
    {
        public SugarCrmModule SugarCrmUsers;
        public SugarCrmDebug Debug;
        public bool UseUserId;
    }
    /// <summary>
    /// To replaces the To recipients of every mail. Count caps how many mails one AlertMonitor call
    /// hands on, and the default -1 means no cap.
    /// </summary>
    public class SugarCrmDebug
    {
        public string To;
        public int Count = -1;
    }
    /// <summary>
    /// Path, User and Password go to SugarCrmSession.Login. Name is the module queried, and its
    /// lowercased form prefixes the column names in the where clause.
    /// </summary>
    public class SugarCrmModule
    {
        public string Name;
        public string User;
        public string Password;
        public string Path;
    }

    class SugarCrmMailAlertCommand : MailAlertCommand
    {
        /// <summary>
        /// Set by the protected AlertMonitor overload from its doc argument. The public
        /// AlertMonitor always passes null.
        /// </summary>
        protected IAboutDocument m_activeDocument = null;
        protected SugarCrmMailAlertCommandSettings m_sugarSettings;
        /// <summary>
        /// Created and logged in by Load. Every lookup in AlertMonitor uses it, so Load must
        /// succeed before any alert is handled.
        /// </summary>
        protected SugarCrmSession m_session = null;
        /// <summary>
        /// Key of the user whose attachment is being built. GetDocumentsList filters documents by
        /// it, so it keeps the value from the last CreateAttachmentAlertList call.
        /// </summary>
        protected string m_activeUser;
        public override void Load(IAboutWinServiceMain main, string path)
        {
            m_main = main;
            m_path = path;

            // The same settings object is stored in both m_sugarSettings and the base m_settings,
            // so base members read the SugarCRM-specific instance.
            m_sugarSettings = (SugarCrmMailAlertCommandSettings)this.ConfigManager.Deserialize(typeof(SugarCrmMailAlertCommandSettings), "sugarcrmmailalertcommand-settings.txt");
            m_settings = this.m_sugarSettings;

            // Both fields hold the same reference, so this check also covers m_sugarSettings
            // before its SugarCrmUsers is read.
            if (this.m_settings == null)
            {
                throw new Exception("sugarcrmmailalertcommand-settings.txtを読み込むことができません。");
            }

            if (this.m_sugarSettings.SugarCrmUsers == null)
            {
                throw new Exception("SugarCrmUsersが設定されていません。");
            }

            if (string.IsNullOrEmpty(m_settings.TemplatePath))
            {
                throw new Exception("TemplatePathが設定されていません。");
            }
            // The template must exist relative to the service path, but m_templatePath keeps the
            // relative value. Velocity resolves it later because its loader path includes m_path.
            string templatePath = System.IO.Path.Combine(m_path, m_settings.TemplatePath);
            if (!File.Exists(templatePath))
            {
                throw new Exception(templatePath + "が存在していません。");
            }
            m_templatePath = m_settings.TemplatePath;

            m_session = new SugarCrmSession();
            SugarCrmLoginResponse response = m_session.Login(m_sugarSettings.SugarCrmUsers.Path, m_sugarSettings.SugarCrmUsers.User, m_sugarSettings.SugarCrmUsers.Password);
            // A login with a nonzero ErrorNumber fails Load with the server's description, so the
            // command never loads without a session.
            if (response.ErrorNumber != 0)
            {
                throw new Exception(response.ErrorDescription);
            }
        }

        public override void AlertMonitor(IAboutMonitorItem item, List<MonitorAlertParam> parms)
        {
            LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "AlertMonitorが呼ばれた。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);

            // Counts the mails handed to the base routine during this call only; it is compared
            // against Debug.Count.
            int count = 0;

            // ひとつのセットをひとりのユーザが対象、複数のセットは複数ユーザが対象となる可能性がある
            // それぞれ別途メールアドレスを取得し、他の検索結果と合程せずにメール送信する
            foreach (IAboutMonitorLeafNode filter in item.Filters)
            {
                foreach (IAboutMonitorAlertLog alert in filter.Alerts)
                {
                    foreach (string key in alert.Keys)
                    {
                        // An empty key cannot identify a user, so it is logged with the filter's
                        // target name and skipped.
                        if (string.IsNullOrEmpty(key))
                        {
                            LogWriter.Write(LogLevel.Warning, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + string.Format("指定された値({0})が取得できませんでした。", filter.TargetName), MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
                            continue;
                        }
                        string strWhere = string.Empty;
                        // With UseUserId, the key is matched against the id column, and single
                        // quotes are doubled to keep it inside the quoted literal. For example,
                        // module Users and key ab'c give users.id='ab''c'.
                        if (this.m_sugarSettings.UseUserId)
                        {
                            strWhere = string.Format("{0}.id='{1}'", this.m_sugarSettings.SugarCrmUsers.Name.ToLower(), key.Replace("'", "''"));
                        }
                        else
                        {
                            // Otherwise the key must hold a last name and then a first name. It is
                            // split on a space first, and on a comma only if that gives fewer than
                            // two parts. For example, "Last First" and "Last,First" both give
                            // last_name='Last' AND first_name='First'. Parts after the second are
                            // ignored, and a key with neither separator is skipped.
                            string[] keys = key.Split(' ');
                            if (keys == null || keys.Length < 2)
                            {
                                keys = key.Split(',');
                                if (keys == null || keys.Length < 2)
                                {
                                    LogWriter.Write(LogLevel.Warning, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + string.Format("指定された値({0})が取得できませんでした。", filter.TargetName), MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
                                    continue;
                                }
                            }
                            // Commas are stripped from both parts, so a space-split key such as
                            // "Last, First" still matches the last name Last.
                            strWhere = string.Format("{0}.last_name='{1}' AND {0}.first_name='{2}'", this.m_sugarSettings.SugarCrmUsers.Name.ToLower(), keys[0].Trim().Replace(",", "").Replace("'", "''"), keys[1].Trim().Replace(",", "").Replace("'", "''"));
                        }

                        string[] names = new string[] { "email1", "first_name", "last_name" };

                        LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + strWhere, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);

                        // Asks for at most one entry from offset 0, with only the mail and name
                        // fields. Only the first returned entry is used.
                        SugarCrmGetEntryListResponse response = m_session.GetEntryList(this.m_sugarSettings.SugarCrmUsers.Name, strWhere, null, 0, 1, names, null, false);
                        if (response.Entries != null && response.Entries.Count > 0)
                        {
                            // The cap is checked only after a match, and break leaves only the
                            // current key loop. Later alerts still reach this check, and they stop
                            // at their first match because count is never reset.
                            if (this.m_sugarSettings.Debug != null && this.m_sugarSettings.Debug.Count != -1 && count >= this.m_sugarSettings.Debug.Count)
                            {
                                break;
                            }
                            SugarCrmEntry entry = (SugarCrmEntry)response.Entries[0];
                            string mail = entry.Get("email1") as string;
                            // Each user gets a fresh copy of the parameter list, and an existing
                            // To entry is replaced by a new object rather than edited. This keeps
                            // one user's address out of the shared parms and out of the next
                            // user's mail.
                            List<MonitorAlertParam> list = new List<MonitorAlertParam>(parms);
                            MonitorAlertParam to = parms.Find(delegate (MonitorAlertParam T) { return T.Name == "To"; });
                            if (to == null)
                            {
                                to = new MonitorAlertParam();
                                to.Name = "To";
                                list.Add(to);
                            }
                            else
                            {
                                int index = list.IndexOf(to);
                                to = new MonitorAlertParam() { Name = to.Name, Value = to.Value };
                                list[index] = to;
                            }
                            // Debug.To replaces the address entirely. Otherwise the user's email1
                            // is appended to any configured To after a comma: a To of A and a user
                            // mail of B give "A,B".
                            if (this.m_sugarSettings.Debug != null && !string.IsNullOrEmpty(this.m_sugarSettings.Debug.To))
                            {
                                to.Value = this.m_sugarSettings.Debug.To;
                            }
                            else if (!string.IsNullOrEmpty(to.Value))
                            {
                                to.Value += ",";
                                to.Value += mail;
                            }
                            else
                            {
                                to.Value = mail;
                            }

                            // The value is the last name, a space, then the first name. A missing
                            // name part becomes empty in the concatenation.
                            MonitorAlertParam userNameParameter = new MonitorAlertParam() { Name = "userName" };
                            string first = entry.Get("first_name") as string;
                            string last = entry.Get("last_name") as string;
                            userNameParameter.Value = last + " " + first;
                            list.Add(userNameParameter);

                            LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "メールアドレスを送信する。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);

                            // Carries the raw alert key. CreateAlertMessage and
                            // CreateAttachmentAlertList look it up to limit documents to this
                            // user.
                            MonitorAlertParam keyParameter = new MonitorAlertParam();
                            keyParameter.Name = "Key";
                            keyParameter.Value = key;
                            list.Add(keyParameter);
                            this.AlertMonitor(item, null, list);
                            count++;
                        }
                        else {
                            LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "メールアドレスが登録されていない。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
                        }
                    }
                }
            }
            LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "AlertMonitorの終了。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Stores doc, runs the base alert routine with one user's parameters, then zeroes m_count.
        /// Without that reset, AlertMonitor2's send-once check would block the next user's mail.
        /// </summary>
        protected virtual void AlertMonitor(IAboutMonitorItem item, IAboutDocument doc, List<MonitorAlertParam> parms)
        {
            m_activeDocument = doc;
            base.AlertMonitor(item, parms);
            m_count = 0;
        }

        public void AlertMonitor2(IAboutMonitorItem item, List<MonitorAlertParam> parms)
        {

            // Any exception while building or sending the mail is logged here and not rethrown. In
            // that case m_count is not raised, and generated files are not deleted.
            try
            {
                LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "アラートメールの送信処理を開始します。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
                // Skips sending once m_count is positive. It is raised after a successful send and
                // cleared by the protected AlertMonitor overload.
                if (m_count > 0)
                {
                    return;
                }

                MailMessage mail = new MailMessage();

                // An empty or malformed From value makes the MailAddress constructor throw, and
                // the outer catch handles it.
                mail.From = new MailAddress(base.GetMonitorAlertValue(parms, "From"));

                string nextMail = base.GetMonitorAlertValue(parms, "To");
                if (!string.IsNullOrEmpty(nextMail))
                {
                    // Semicolons are turned into commas because MailAddressCollection.Add accepts
                    // a comma-separated list of addresses.
                    mail.To.Add(nextMail.Replace(';', ','));
                }

                nextMail = base.GetMonitorAlertValue(parms, "CC");
                if (!string.IsNullOrEmpty(nextMail))
                {
                    mail.CC.Add(nextMail.Replace(';', ','));
                }

                nextMail = base.GetMonitorAlertValue(parms, "Bcc");
                if (!string.IsNullOrEmpty(nextMail))
                {
                    mail.Bcc.Add(nextMail.Replace(';', ','));
                }

                // Only the exact value "true" enables the attachment. The same test later decides
                // whether files are deleted, so the three paths stay empty when it is off.
                MonitorAlertParam param = parms.Find(delegate (MonitorAlertParam p) { return p.Name == "AttachAlertList"; });

                //  作成済みファイルを削除するかどうかを判断する
                string csvDirectory = string.Empty;
                string csvPath = string.Empty;
                string zipPath = string.Empty;

                if (param != null && string.Equals(param.Value, "true"))
                {
                    LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "添付ファイルの作成処理を開始します。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);

                    Attachment attach = CreateAttachmentAlertList(item, parms, out csvDirectory, out csvPath, out zipPath);
                    if (attach != null)
                    {
                        mail.Attachments.Add(attach);
                    }
                }

                // When SubjectPath is set, that template is rendered with the same parameters as
                // the body. Otherwise the fixed Subject is used.
                mail.Subject = (string.IsNullOrEmpty(this.m_settings.SubjectPath)) ? (this.m_settings.Subject) : this.CreateAlertMessage(item, parms, this.m_settings.SubjectPath);
                mail.IsBodyHtml = false;

                // The body template is rendered for the user named by the Key parameter.
                mail.Body = this.CreateAlertMessage(item, parms, this.m_templatePath);

                SmtpClient smtp = new SmtpClient(this.m_settings.Server.Address);
                smtp.Credentials = new System.Net.NetworkCredential(this.m_settings.Server.User, this.m_settings.Server.Password);
                smtp.EnableSsl = this.m_settings.Server.Ssl;
                smtp.Port = this.m_settings.Server.Port;

                LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "メールを送信します。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);

                smtp.Send(mail);
                LogWriter.Write(LogLevel.Information, "##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "メールの送信が完了しました。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);

                // Reached only after Send succeeds, so a failed send leaves the message undisposed
                // and the files in place.
                mail.Dispose();

                //  生成したファイルを削除する
                bool isdeletecsv = true;
                bool iszipdelete = true;
                bool isdeletedirectory = false;
                if (parms != null)
                {
                    foreach (MonitorAlertParam p in parms)
                    {
                        if (string.Equals(p.Name, "ZIPDelete") && string.Equals(p.Value, "false"))
                        {
                            iszipdelete = false;
                        }

                        if (string.Equals(p.Name, "CSVDelete") && string.Equals(p.Value, "false"))
                        {
                            isdeletecsv = false;
                        }

                        if (string.Equals(p.Name, "DirectoryDelete") && string.Equals(p.Value, "true"))
                        {
                            isdeletedirectory = true;
                        }
                    }
                }

                // Deletion runs only when an attachment was requested. Each deletion failure is
                // logged separately, so one failure does not stop the others.
                if (param != null && string.Equals(param.Value, "true"))
                {
                    if (iszipdelete)
                    {
                        try
                        {
                            File.Delete(zipPath);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteException("##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "でzipファイルが削除できませんでした。パス：" + zipPath, e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
                        }
                    }

                    if (isdeletecsv)
                    {
                        try
                        {
                            File.Delete(csvPath);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteException("##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "でcsvファイルが削除できませんでした。パス：" + csvPath, e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
                        }
                    }

                    if (isdeletedirectory)
                    {
                        try
                        {
                            // Deletes the CSV directory recursively, including anything else
                            // stored in it.
                            Directory.Delete(csvDirectory, true);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteException("##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "でフォルダが削除できませんでした。パス：" + csvDirectory, e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
                        }
                    }
                }
                // Marks this mail as sent, so later calls skip sending until the protected
                // overload resets the count.
                m_count++;
            }
            catch (Exception e)
            {
                LogWriter.WriteException("##### MONITOR(" + Thread.CurrentThread.ManagedThreadId.ToString() + ") " + item.Name + "でメールが送信できませんでした。設定もしくは接続環境を確認してください。", e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Builds a new Velocity engine on each call, whose loader searches the working directory
        /// and then the service path. Any error, such as a missing Key parameter or an item without
        /// a first filter or alert, is written to the console and null is returned.
        /// </summary>
        protected override string CreateAlertMessage(IAboutMonitorItem item, List<MonitorAlertParam> parms, string path)
        {
            string ret = null;
            try
            {
                ExtendedProperties props = new ExtendedProperties();

                VelocityEngine ve = new VelocityEngine();
                props.SetProperty("file.resource.loader.path", new System.Collections.ArrayList(new string[] { ".", this.m_path }));
                ve.Init(props);

                VelocityContext context = new VelocityContext();
                GetAlertsKeys(item);
                string user = parms.Find(delegate (MonitorAlertParam T) { return T.Name == "Key"; }).Value;

                context.Put("user", user);
                // Only the first filter's first alert supplies alerts, from, to and name. The
                // alerts value holds that alert's documents for the current user's key.
                context.Put("alerts", item.Filters[0].Alerts[0].GetDocuments(user));
                context.Put("from", item.Filters[0].Alerts[0].From);
                context.Put("to", item.Filters[0].Alerts[0].To);
                context.Put("name", item.Filters[0].Alerts[0].Name);
                context.Put("alertcommand", this);
                HttpUtility util = new HttpUtility();
                context.Put("HttpUtility", util);

                if (parms != null)
                {
                    // Every parameter is also put under its own name, so Key, userName and To are
                    // usable directly in the template. A parameter named user or alerts would
                    // overwrite the values set above.
                    foreach (MonitorAlertParam param in parms)
                    {
                        context.Put(param.Name, param.Value);
                    }
                }
                context.Put("params", parms);

                Template t = ve.GetTemplate(path, "UTF-8");
                StringWriter writer = new StringWriter();
                t.Merge(context, writer);
                ret = writer.GetStringBuilder().ToString();
            }
            catch (Exception exception)
            {
                Console.Write(exception.Message);
            }
            return ret;
        }

        protected override Attachment CreateAttachmentAlertList(IAboutMonitorItem item, List<MonitorAlertParam> parms, out string csvDirectory, out string csvPath, out string zipPath)
        {
            // Stores the Key parameter as the active user before the base builds the attachment.
            // Without a Key parameter this throws, which AlertMonitor2 catches.
            m_activeUser = parms.Find(delegate (MonitorAlertParam T) { return T.Name == "Key"; }).Value;
            return base.CreateAttachmentAlertList(item, parms, out csvDirectory, out csvPath, out zipPath);
        }

        /// <summary>
        /// Collects up to rows documents for m_activeUser from all alert logs of a branch or leaf
        /// node, converting each document into its column values. Any other kind of node gives an
        /// empty list. With rows 2 and logs holding 1 and 3 documents, the result is the first
        /// log's document and the second log's first document; rows 0 gives an empty list.
        /// </summary>
        protected override List<List<string>> GetDocumentsList(IAboutMonitorNode item, List<ColumnItem> columnItems, int rows)
        {
            List<List<string>> ret = new List<List<string>>();

            if (item is IAboutMonitorBranchNode)
            {
                IAboutMonitorBranchNode branch = item as IAboutMonitorBranchNode;
                int count = 0;
                foreach (IAboutMonitorAlertLog log in branch.Alerts)
                {
                    foreach (IAboutDocument document in log.GetDocuments(m_activeUser))
                    {
                        if (count >= rows)
                        {
                            return ret;
                        }
                        ret.Add(DocumentConvertToList(document, columnItems));
                        count++;
                    }
                }
            }
            else if (item is IAboutMonitorLeafNode)
            {
                IAboutMonitorLeafNode leaf = item as IAboutMonitorLeafNode;
                int count = 0;
                foreach (IAboutMonitorAlertLog log in leaf.Alerts)
                {
                    foreach (IAboutDocument document in log.GetDocuments(m_activeUser))
                    {
                        if (count >= rows)
                        {
                            return ret;
                        }
                        ret.Add(DocumentConvertToList(document, columnItems));
                        count++;
                    }
                }
            }
            return ret;
        }
    }
}
