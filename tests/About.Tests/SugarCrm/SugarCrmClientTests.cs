/*
 * Runs a SugarCrmSession and the mail alert command against a SugarCrmStandIn served by a
 * StandInHost, with an SmtpStandIn catching outgoing mail. Each test instance gets its own host,
 * an "admin"/"secret" user and a unique temp folder, and Dispose shuts both servers down and
 * deletes the folder. AlertCommand copies the mailalert templates into that folder and writes XML
 * settings there that point the Users module at the host's REST path. It then builds the command
 * by type name and loads it, so credentials are checked while the command is being built. The
 * nested Item, Leaf and Alert classes form a minimal monitor item whose single alert carries the
 * given keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AboutPlugin;
using AboutSugarCrm;
using AboutWinService;
using StandIns;
using Xunit;

namespace About.Tests.SugarCrm
{
    public class SugarCrmClientTests : IDisposable
    {
        static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SugarCrm");

        /// <summary>
        /// The SugarCrmStandIn passed here is fetched back in the constructor through Get, so tests
        /// can seed users and entries and read what the client wrote.
        /// </summary>
        readonly StandInHost m_host = new StandInHost(0, new SugarCrmStandIn());
        readonly SugarCrmStandIn m_sugar;
        readonly string m_url;
        readonly SmtpStandIn m_smtp = new SmtpStandIn();
        /// <summary>
        /// The "N" format of a new Guid gives every test instance its own folder, so copied
        /// templates and settings never collide between tests.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "sugarcrm-" + Guid.NewGuid().ToString("N"));

        public SugarCrmClientTests()
        {
            m_sugar = m_host.Get<SugarCrmStandIn>();
            m_sugar.AddUser("admin", "secret");
            // Both the direct session tests and the alert command's settings log in through this
            // endpoint.
            m_url = m_host.BaseUrl + "sugarcrm/service/v2/rest.php";
        }

        public void Dispose()
        {
            m_host.Dispose();
            m_smtp.Dispose();
            // The existence check is needed because only tests that call AlertCommand create the
            // folder. The delete is recursive because the folder holds copied templates and a
            // settings file.
            if (Directory.Exists(m_folder)) Directory.Delete(m_folder, true);
        }

        [Fact]
        public void A_server_that_does_not_answer_gives_DisconnectedException()
        {
            var session = new SugarCrmSession();
            // FreePort names a port where nothing listens, so the request fails with a
            // WebException. The session wraps that exception, and the next line checks it as the
            // inner exception.
            var e = Assert.Throws<About.Exceptions.DisconnectedException>(() => session.Login("http://127.0.0.1:" + StandInHost.FreePort() + "/", "admin", "secret"));
            Assert.IsType<System.Net.WebException>(e.InnerException);
        }

        MailAlertCommand AlertCommand(string password, bool useUserId = false)
        {
            Directory.CreateDirectory(m_folder);
            // Copies every file in Data/SugarCrm/mailalert, including mail.vm and subject.vm named
            // in the settings. File.Copy does not overwrite, so a second call in the same test
            // would throw.
            foreach (var file in Directory.GetFiles(Path.Combine(DataDir, "mailalert")))
                File.Copy(file, Path.Combine(m_folder, Path.GetFileName(file)));
            var settings = new SugarCrmMailAlertCommandSettings
            {
                TemplatePath = "mail.vm", SubjectPath = "subject.vm",
                Server = new MailServerSettings { Address = "127.0.0.1", Port = m_smtp.Port },
                SugarCrmUsers = new SugarCrmModule { Name = "Users", User = "admin", Password = password, Path = m_url },
                UseUserId = useUserId,
            };
            // The settings are serialized as XML into the same folder that Load is given below.
            using (var writer = new StreamWriter(Path.Combine(m_folder, "sugarcrmmailalertcommand-settings.txt")))
                new XmlSerializer(typeof(SugarCrmMailAlertCommandSettings)).Serialize(writer, settings);
            // The Windows service creates its commands by type name; SugarCrmMailAlertCommand is internal.
            var command = (MailAlertCommand)new SimpleConfigManager(m_folder).CreateModuleInstance(new PluginModule { Type = "AboutSugarCrm.SugarCrmMailAlertCommand, AboutSugarCrm" });
            // A wrong password makes the AlertCommand call throw with the server's message, which
            // the refused-login test relies on.
            command.Load(null, m_folder);
            return command;
        }

        [Fact]
        public void Alert_for_a_user_name_key_mails_the_rendered_message_to_that_users_address()
        {
            // The command looks up this Users entry by user_name. Its name fields and email1
            // supply the rendered subject, the body and the recipient.
            m_sugar.SetEntry("Users", new Dictionary<string, string> { ["user_name"] = "yamada", ["last_name"] = "Yamada", ["first_name"] = "Taro", ["email1"] = "taro@example.com" });
            var command = AlertCommand("secret");

            // The alert carries two keys, but only one matches the seeded user's name; the single
            // message asserted below shows that the non-matching key sends nothing. The "From"
            // parameter supplies the sender address.
            command.AlertMonitor(new Item("期限切れ", "Yamada Taro", "Nobody Here", "single"), new List<MonitorAlertParam> { new MonitorAlertParam { Name = "From", Value = "alert@example.com" } });

            var mail = Assert.Single(m_smtp.Messages);
            Assert.Equal("alert@example.com", mail.From);
            Assert.Equal(new[] { "taro@example.com" }, mail.To);
            Assert.Equal("[期限切れ] Yamada Taro", mail.Subject);
            // CRLF is turned into LF so the comparison does not depend on the template's line
            // endings.
            Assert.Equal("Yamada Taro 様\n\n「期限切れ」の通知が Yamada Taro さんに届いています。\n宛先: taro@example.com\n", mail.Body.Replace("\r\n", "\n"));
        }

        [Fact]
        public void A_refused_login_fails_Load_with_the_servers_description()
        {
            var e = Assert.Throws<Exception>(() => AlertCommand("wrong"));
            // The server's refusal text reaches the caller unchanged as the exception message.
            Assert.Equal("Login attempt failed please check the username and password", e.Message);
        }

        [Fact]
        public void SetEntry_saves_a_windows_path_and_a_phone_number_unchanged()
        {
            using (var session = new SugarCrmSession())
            {
                session.Login(m_url, "admin", "secret");
                // A backslashed path and a value with a plus sign must reach the server exactly as
                // given; the assertion reads them back from the stored entry.
                session.SetEntry("Documents", new Dictionary<string, object> { ["filename"] = @"C:\temp\new\scan.pdf", ["phone_work"] = "+81 3-1234-5678" });
            }

            var entry = Assert.Single(m_sugar.Entries("Documents"));
            Assert.Equal(new[] { @"C:\temp\new\scan.pdf", "+81 3-1234-5678" }, new[] { entry["filename"], entry["phone_work"] });
        }

        class Item : IAboutMonitorItem
        {
            public Item(string name, params string[] keys)
            {
                Name = name;
                // One leaf holding one alert whose Name equals the item name and whose Keys are
                // the constructor's keys.
                Filters = new List<IAboutMonitorLeafNode> { new Leaf { Alerts = new List<IAboutMonitorAlertLog> { new Alert { Name = name, Keys = keys.ToList() } } } };
            }
            public string Name { get; }
            public List<IAboutMonitorLeafNode> Filters { get; }
        }

        class Leaf : IAboutMonitorLeafNode
        {
            public string TargetName => "assigned_user_name";
            public List<IAboutMonitorAlertLog> Alerts { get; set; }
        }

        class Alert : IAboutMonitorAlertLog
        {
            public string Name { get; set; }
            public DateTime From => new DateTime(2024, 4, 1);
            public DateTime To => new DateTime(2024, 4, 30);
            public List<string> Keys { get; set; }
            /// <summary>
            /// Returns an empty list, so the alert has no documents attached.
            /// </summary>
            public List<IAboutDocument> GetDocuments(string key) => new List<IAboutDocument>();
        }
    }
}
