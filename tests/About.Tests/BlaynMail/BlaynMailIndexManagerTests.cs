/*
 * Tests BlaynMailIndexManager against the contact service that m_host serves. Each test splices a
 * writer element into the copied settings file and builds the manager through SimpleApplication.
 * It then writes documents with Write and checks the service's live list through m_blaynMail,
 * where Contacts() gives live contacts and Contacts(true) gives trashed ones. The constructor
 * seeds one user and one contact, so every test starts from a non-empty list that create mode has
 * to replace. Dispose removes the plug-in folder before it stops the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using About.Tests.HotProfile;
using AboutBlaynMail;
using AboutPlugin;
using StandIns;
using Xunit;

namespace About.Tests.BlaynMail
{
	/// <summary>BlaynMailIndexManager (003): the BlaynMail contact list as an index, written and read through the stand-in.</summary>
	public class BlaynMailIndexManagerTests : IDisposable
	{
		/// <summary>
		/// Port 0 lets the host choose a free port. BaseUrl then carries the real one, and the
		/// plug-in folder is made with it so the manager talks to this host.
		/// </summary>
		readonly StandInHost m_host = new StandInHost(0, new BlaynMailStandIn());
		readonly BlaynMailStandIn m_blaynMail;
		readonly PluginFolder m_folder;

		public BlaynMailIndexManagerTests()
		{
			m_blaynMail = m_host.Get<BlaynMailStandIn>();
			m_blaynMail.AddUser("batch", "batchpass", "app-key");
			// The c15 column holds a contact's email, the key the tests look contacts up by. This
			// seeded row is the one a create-mode writer must drop.
			m_blaynMail.AddContact(new Dictionary<string, string> { ["c0"] = "旧社", ["c1"] = "古川", ["c15"] = "old@example.com" });
			m_folder = new PluginFolder("BlaynMail", "indexmanager", m_host.BaseUrl);
		}

		public void Dispose()
		{
			m_folder.Dispose();
			m_host.Dispose();
		}

		/// <summary>The manager of index-module.txt, its writer settings (blaynmailindexmanager-settings.txt) given.</summary>
		BlaynMailIndexManager Load(string writer)
		{
			string settings = m_folder["blaynmailindexmanager-settings.txt"];
			// Inserts the writer element right after the closing QueryUri tag. An empty string
			// leaves the settings unchanged, which gives the default writer that the first test
			// relies on.
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("</QueryUri>", "</QueryUri>" + writer));
			// Builds whatever manager the folder's index module names. The cast throws if that is
			// not a BlaynMailIndexManager.
			return (BlaynMailIndexManager)SimpleApplication.CreateIndexManager(m_folder.Path, new SimpleConfigManager(m_folder.Path), null, "text");
		}

		static void Write(IAboutWriter writer, IAboutIndexManager im, string company, string name, string email)
		{
			IAboutDocument doc = im.CreateDocument();
			doc.Add(im.CreateField("company", company, DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
			doc.Add(im.CreateField("fullname", name, DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
			doc.Add(im.CreateField("email", email, DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
			writer.AddDocument(doc);
		}

		string Contact(string email, string field)
		{
			// Single throws when no contact or more than one contact has the email, so every
			// lookup also checks that the email stays unique in the list.
			return m_blaynMail.Contacts().Single(c => c["c15"] == email)[field];
		}

		[Fact]
		public void Writer_replaces_the_list_then_updates_by_unique_key_and_the_searcher_reads_the_exported_contacts()
		{
			var im = Load("");
			// With create true, Close leaves only the two written contacts. The seeded one is
			// removed without passing through the trash.
			IAboutWriter writer = im.CreateWriter(true);
			Write(writer, im, "青空商事", "山田太郎", "taro@example.com");
			Write(writer, im, "緑化学", "佐藤一郎", "ichiro@example.com");
			writer.Close();
			Assert.Equal(new[] { "ichiro@example.com", "taro@example.com" }, m_blaynMail.Contacts().Select(c => c["c15"]).OrderBy(e => e));
			Assert.Empty(m_blaynMail.Contacts(true));

			// With create false, the existing email updates its row in place and the new email
			// adds a row. That gives 2 + 1 = 3 contacts.
			writer = im.CreateWriter(false);
			Write(writer, im, "青空商事", "山田太郎（改）", "taro@example.com");
			Write(writer, im, "緑化学", "鈴木花子", "hanako@example.com");
			writer.Close();
			Assert.Equal(3, m_blaynMail.Contacts().Count);
			Assert.Equal("山田太郎（改）", Contact("taro@example.com", "c1"));

			var all = im.CreateSearcher().Query("*:*", "", false).Documents;
			Assert.Equal(3, all.Count);
			var taro = all.Single(d => d.Get("email") == "taro@example.com");
			Assert.Equal("山田太郎（改）", taro.Get("fullname"));
			Assert.Equal("青空商事", taro.Fields.Single(f => f.Name == "company").Value);
			// The company word is shared by the third contact written earlier and the newly added
			// one, so the search returns exactly those two.
			var found = im.CreateSearcher().Query("緑化学", "", false).Documents;
			Assert.Equal(new[] { "hanako@example.com", "ichiro@example.com" }, found.Select(d => d.Get("email")).OrderBy(e => e));
		}

		[Fact]
		public void Pooled_writer_imports_every_LimitPool_contacts_and_merges_an_update_into_the_exported_row()
		{
			// With LimitPool 2, the first two documents are imported as soon as the pool fills,
			// before Close. Close then imports the remaining third.
			var im = Load("<Writer><Type>POOL</Type><LimitPool>2</LimitPool></Writer>");
			IAboutWriter writer = im.CreateWriter(true);
			Write(writer, im, "青空商事", "山田太郎", "taro@example.com");
			Write(writer, im, "青空商事", "鈴木花子", "hanako@example.com");
			Assert.Equal(2, m_blaynMail.Contacts().Count);
			Write(writer, im, "緑化学", "佐藤一郎", "ichiro@example.com");
			writer.Close();
			Assert.Equal(new[] { "hanako@example.com", "ichiro@example.com", "taro@example.com" }, m_blaynMail.Contacts().Select(c => c["c15"]).OrderBy(e => e));

			// A memo set directly on the service must still be there after the update below.
			m_blaynMail.UpdateContact(m_blaynMail.Contacts().Single(c => c["c15"] == "taro@example.com")["contactID"], new Dictionary<string, string> { ["memo"] = "VIP" });
			writer = im.CreateWriter(false);
			// This document has no company field. The asserts show that the stored company and
			// memo are kept, and only the name column changes.
			IAboutDocument doc = im.CreateDocument();
			doc.Add(im.CreateField("fullname", "山田太郎（改）", DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
			doc.Add(im.CreateField("email", "taro@example.com", DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
			writer.AddDocument(doc);
			writer.Close();
			Assert.Equal(3, m_blaynMail.Contacts().Count);
			Assert.Equal("山田太郎（改）", Contact("taro@example.com", "c1"));
			Assert.Equal("青空商事", Contact("taro@example.com", "c0"));
			Assert.Equal("VIP", Contact("taro@example.com", "memo"));
		}

		[Fact]
		public void DeleteDocuments_deletes_only_the_contacts_its_text_finds_and_DeleteAll_by_list_empties_list_and_trash()
		{
			// Delete set to List makes DeleteAll empty both the list and the trash.
			var im = Load("<Writer><Delete>List</Delete></Writer>");
			m_blaynMail.AddContact(new Dictionary<string, string> { ["c1"] = "鈴木花子", ["c15"] = "hanako@example.com" });
			IAboutWriter writer = im.CreateWriter(false);
			// The text matches only the added contact, so the seeded contact stays and nothing is
			// moved to the trash.
			writer.DeleteDocuments("text", "hanako@example.com");
			Assert.Equal("old@example.com", Assert.Single(m_blaynMail.Contacts())["c15"]);
			Assert.Empty(m_blaynMail.Contacts(true));

			writer.DeleteAll();
			Assert.Empty(m_blaynMail.Contacts());
			Assert.Empty(m_blaynMail.Contacts(true));
		}
	}
}
