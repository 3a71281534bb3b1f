/*
 * Runs the BlaynMail plug-ins against a BlaynMailStandIn seeded with three contacts, creating each
 * plug-in by type name through SimpleConfigManager. Results are read back from the plug-in's own
 * index with a name:contacts query. Contacts are stored by column key (c0 company, c1 full name,
 * c15 email) and get ids 1, 2 and 3 in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using About.Tests.HotProfile;
using AboutPlugin;
using StandIns;
using Xunit;

namespace About.Tests.BlaynMail
{
	/// <summary>The two BlaynMail plug-ins (003) indexing contacts of the BlaynMail stand-in into a FileSystemIndexManager index.</summary>
	public class BlaynMailApplicationTests : IDisposable
	{
		readonly StandInHost m_host = new StandInHost(0, new BlaynMailStandIn());
		readonly BlaynMailStandIn m_blaynMail;

		public BlaynMailApplicationTests()
		{
			m_blaynMail = m_host.Get<BlaynMailStandIn>();
			// The login the folder settings use; the refused-login test breaks only the password
			// in that settings file.
			m_blaynMail.AddUser("batch", "batchpass", "app-key");
			AddContact("青空商事", "山田太郎", "taro@example.com");
			AddContact("青空商事", "鈴木花子", "hanako@example.com");
			AddContact("緑化学", "佐藤一郎", "ichiro@example.com");
		}

		public void Dispose()
		{
			m_host.Dispose();
		}

		string AddContact(string company, string name, string email)
		{
			return m_blaynMail.AddContact(new Dictionary<string, string> { ["c0"] = company, ["c1"] = name, ["c15"] = email });
		}

		static SimpleApplication Load(PluginFolder folder, string type)
		{
			var app = (SimpleApplication)new SimpleConfigManager(folder.Path).CreateModuleInstance(
				new PluginModule { Path = "AboutBlaynMail.dll", Type = type });
			app.Load(folder.Path);
			return app;
		}

		static List<IAboutDocument> Indexed(SimpleApplication app)
		{
			// Every indexed contact carries name:contacts, so this query returns the whole contact
			// set.
			return app.IndexManager.CreateSearcher().Query("name:contacts", "", false).Documents;
		}

		[Fact]
		public void BlaynMailApplication_indexes_each_listed_contact_from_its_XML_detail()
		{
			using (var folder = new PluginFolder("BlaynMail", "xml", m_host.BaseUrl))
			{
				var app = Load(folder, "AboutBlaynMail.BlaynMailApplication");
				app.CreateDocumentIndex(null);

				var result = Assert.Single(app.Results);
				Assert.Null(result.e);
				// fileCount counts the contacts indexed in this run.
				Assert.Equal(3, result.fileCount);
				var docs = Indexed(app);
				// Contact fields are mapped to email, fullname, company and contactID, and each
				// document is tagged with appname.
				Assert.Equal(new[] { "hanako@example.com", "ichiro@example.com", "taro@example.com" }, docs.Select(d => d.Get("email")).OrderBy(e => e));
				var taro = docs.Single(d => d.Get("email") == "taro@example.com");
				Assert.Equal("山田太郎", taro.Get("fullname"));
				Assert.Equal("青空商事", taro.Get("company"));
				Assert.Equal("1", taro.Get("contactID"));
				Assert.Equal("BlaynMail", taro.Get("appname"));
			}
		}

		[Fact]
		public void BlaynMailApplicationEx_pages_the_list_and_maps_the_Shift_JIS_CSV_detail_by_its_headings()
		{
			using (var folder = new PluginFolder("BlaynMail", "csv", m_host.BaseUrl))
			{
				var app = Load(folder, "AboutBlaynMail.BlaynMailApplicationEx");
				app.CreateDocumentIndex(null);

				Assert.Equal(3, Assert.Single(app.Results).fileCount);
				var docs = Indexed(app);
				// pages of LimitCount 2: all three contacts; the unmapped 会社名 column before 氏名 shifts nothing
				Assert.Equal(new[] { "佐藤一郎", "山田太郎", "鈴木花子" }, docs.Select(d => d.Get("fullname")).OrderBy(n => n));
				Assert.Equal("hanako@example.com", docs.Single(d => d.Get("fullname") == "鈴木花子").Get("email"));
			}
		}

		[Fact]
		public void Update_run_skips_unchanged_contacts_by_UniqueKeys_and_keeps_only_the_latest_of_a_changed_one()
		{
			using (var folder = new PluginFolder("BlaynMail", "xml", m_host.BaseUrl))
			{
				var app = Load(folder, "AboutBlaynMail.BlaynMailApplication");
				app.CreateDocumentIndex(null);

				// Changes contact 2 and adds contact 4 after the full build; contacts 1 and 3 stay
				// as they were.
				m_blaynMail.UpdateContact("2", new Dictionary<string, string> { ["c1"] = "田中花子" });
				AddContact("緑化学", "高橋次郎", "jiro@example.com");
				// an update run (the writer not in create mode)
				typeof(SimpleApplication).GetMethod("ModifyDocumentIndex", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(app, new object[] { false, null, null, null });

				var docs = Indexed(app);
				// Only the changed and the new contact are indexed (2). Contact 2's old document
				// is replaced, so each id appears once and carries the new name.
				Assert.Equal(2, Assert.Single(app.Results).fileCount);
				Assert.Equal(new[] { "1", "2", "3", "4" }, docs.Select(d => d.Get("contactID")).OrderBy(id => id));
				Assert.Equal("田中花子", docs.Single(d => d.Get("contactID") == "2").Get("fullname"));
			}
		}

		[Fact]
		public void A_refused_login_is_kept_as_the_sources_error_and_nothing_is_indexed()
		{
			using (var folder = new PluginFolder("BlaynMail", "xml", m_host.BaseUrl))
			{
				// Replaces only the password in the folder's copy of the settings.
				System.IO.File.WriteAllText(folder["blaynmail-settings.txt"],
					System.IO.File.ReadAllText(folder["blaynmail-settings.txt"]).Replace("batchpass", "wrong"));
				var app = Load(folder, "AboutBlaynMail.BlaynMailApplication");
				app.CreateDocumentIndex(null);

				var result = Assert.Single(app.Results);
				// The refused login is stored in the single result instead of thrown, and
				// fileCount and the index stay at 0.
				Assert.Equal("BlaynMailサーバーにログインすることができません。", result.e.Message);
				Assert.Equal(0, result.fileCount);
				Assert.Equal(0, app.IndexManager.NumDocs);
			}
		}
	}
}
