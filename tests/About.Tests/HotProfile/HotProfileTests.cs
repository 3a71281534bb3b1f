/*
 * Runs HotProfileApplication against the service served by m_host, and FileNameApplication against
 * files in a local folder. Each app is loaded from a copied plug-in folder and indexed once. The
 * tests then check the single entry in Results and the documents that MemoryIndexManager
 * collected. The constructor registers one user, and the refused-login test breaks that user's
 * password by editing the copied settings file. Index casts the app's manager, so these plug-in
 * folders must name MemoryIndexManager as their index module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using About.Tests.Core;
using AboutHotProfile;
using AboutHotProfile.Util;
using StandIns;
using Xunit;

namespace About.Tests.HotProfile
{
	public class HotProfileTests : IDisposable
	{
		readonly StandInHost m_host = new StandInHost(0, new HotProfileStandIn());
		readonly HotProfileStandIn m_hotProfile;

		public HotProfileTests()
		{
			m_hotProfile = m_host.Get<HotProfileStandIn>();
			m_hotProfile.AddUser("A001", "taro", "secret");
		}

		public void Dispose()
		{
			m_host.Dispose();
		}

		/// <summary>
		/// Throws InvalidCastException if the folder's index module names another manager.
		/// </summary>
		static MemoryIndexManager Index(AboutPlugin.SimpleApplication app) => (MemoryIndexManager)app.IndexManager;

		[Fact]
		public void HotProfileApplication_indexes_the_records_of_its_module_page_by_page()
		{
			// Three records, each with a two-item tag list. The asserts show that record order is
			// kept, every document gets the same name field, and the list becomes one value joined
			// by a space.
			var cards = m_hotProfile.Module("A001", "business_cards");
			foreach (var name in new[] { "山田", "鈴木", "佐藤" })
				cards[name] = new Dictionary<string, object> { ["id"] = name, ["family_name"] = name, ["tag_ids"] = new List<string> { "1", "2" } };
			using (var folder = new PluginFolder("HotProfile", "hotprofile", m_host.BaseUrl))
			{
				var app = new HotProfileApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				var result = Assert.Single(app.Results);
				Assert.Null(result.e);
				Assert.Equal(3, result.fileCount);
				var docs = Index(app).Documents;
				Assert.Equal(new[] { "山田", "鈴木", "佐藤" }, docs.Select(d => d.Get("family_name")));
				Assert.All(docs, d => Assert.Equal("名刺", d.Get("name")));
				Assert.Equal("1 2", docs[0].Get("tag_ids"));
			}
		}

		[Fact]
		public void HotProfileApplication_with_a_refused_login_fails_its_source_and_indexes_nothing()
		{
			using (var folder = new PluginFolder("HotProfile", "hotprofile", m_host.BaseUrl))
			{
				// Replacing the password in the settings makes the service refuse the login. The
				// failure is recorded in Results rather than thrown.
				File.WriteAllText(folder["hotprofile-settings.txt"], File.ReadAllText(folder["hotprofile-settings.txt"]).Replace("secret", "wrong"));
				var app = new HotProfileApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				Assert.IsType<HotProfileApiException>(Assert.Single(app.Results).e);
				Assert.Empty(Index(app).Documents);
			}
		}

		[Fact]
		public void HotProfileApplication_against_an_unreachable_server_fails_as_disconnected()
		{
			// FreePort returns a port that nothing listens on, so every request fails to connect.
			using (var folder = new PluginFolder("HotProfile", "hotprofile", "http://127.0.0.1:" + StandInHost.FreePort() + "/"))
			{
				var app = new HotProfileApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				Assert.IsType<About.Exceptions.DisconnectedException>(Assert.Single(app.Results).e);
			}
		}

		[Fact]
		public void FileNameApplication_indexes_the_files_one_folder_down_by_their_names()
		{
			using (var folder = new PluginFolder("HotProfile", "filename", null))
			{
				// Two dated subfolders plus one file placed directly in images. Only files one
				// level down become documents.
				Directory.CreateDirectory(folder["images/2024"]);
				Directory.CreateDirectory(folder["images/2025"]);
				File.WriteAllText(folder["images/2024/山田商事_名刺.jpg"], "a");
				File.WriteAllText(folder["images/2025/鈴木工業_名刺.jpg"], "bb");
				File.WriteAllText(folder["images/top_level.jpg"], "ccc");
				var app = new FileNameApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				var result = Assert.Single(app.Results);
				Assert.Null(result.e);
				// 1 + 2 = 3 bytes from the two subfolder files. The top-level file's 3 bytes are
				// not counted.
				Assert.Equal(3, result.fileSize);
				var docs = Index(app).Documents;
				// company is the part of the file name before the underscore, and folder is the
				// subfolder's name.
				Assert.Equal(new[] { "山田商事", "鈴木工業" }, docs.Select(d => d.Get("company")));
				Assert.Equal(new[] { "2024", "2025" }, docs.Select(d => d.Get("folder")));
				// The failed folder is created beside images even though no file failed.
				Assert.True(Directory.Exists(folder["failed"]));
			}
		}

		[Fact]
		public void FileNameApplication_refuses_a_failed_folder_among_the_folders_it_reads()
		{
			using (var folder = new PluginFolder("HotProfile", "filename", null))
			{
				Directory.CreateDirectory(folder["images/2024"]);
				// Pointing the failed folder inside images places it among the folders being read.
				// The app rejects that before it creates the folder.
				File.WriteAllText(folder["filename-settings.txt"], File.ReadAllText(folder["filename-settings.txt"]).Replace("../failed", "failed"));
				var app = new FileNameApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				Assert.Contains("移動先フォルダが取得対象の中にあります", Assert.Single(app.Results).e.Message);
				Assert.False(Directory.Exists(folder["images/failed"]));
			}
		}
	}
}
