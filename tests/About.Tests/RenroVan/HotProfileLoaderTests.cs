/*
 * Drives the loaders and the tag sender that talk to HotProfileStandIn, served over HTTP by
 * StandInHost. Each test seeds records into the per-company modules, logs in through
 * LoginTokenGetter where needed, and runs one loader or the sender. It then compares what comes
 * back or what was written to the modules. xUnit builds the class anew for every test, so each
 * test gets its own host and its own user A001/taro. The "RenroVan" collection runs these tests
 * one at a time with others sharing static state such as TemporaryTags.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hammock.TransferTool.ViewModel;
using RenroVan;
using RenroVan.Model;
using RenroVan.ViewModel;
using StandIns;
using Xunit;

namespace About.Tests.RenroVan
{
	/// <summary>004's HOT Profile loaders against the HOT Profile stand-in.</summary>
	[Collection("RenroVan")]
	public class HotProfileLoaderTests : IDisposable
	{
		/// <summary>
		/// Created per test instance and disposed in Dispose, so seeded records never carry over
		/// from one test to the next.
		/// </summary>
		readonly StandInHost m_host = new StandInHost(0, new HotProfileStandIn());
		readonly HotProfileStandIn m_hotProfile;
		readonly BcOutsideConfig m_config;
		readonly string m_userId;

		public HotProfileLoaderTests()
		{
			m_hotProfile = m_host.Get<HotProfileStandIn>();
			// AddUser returns the new user's id as a string; the tests parse it to long where a
			// numeric id is needed.
			m_userId = m_hotProfile.AddUser("A001", "taro", "secret");
			// The loaders reach the server at BaseUrl + "hotprofile" with the same company, user
			// and password that AddUser registered.
			m_config = new BcOutsideConfig { Server = m_host.BaseUrl + "hotprofile", CompanyCode = "A001", User = "taro", Password = "secret" };
		}

		public void Dispose()
		{
			m_host.Dispose();
		}

		/// <summary>
		/// Builds a record from alternating keys and values: Record("id", "7", "name", "x") gives
		/// {id: "7", name: "x"}. An odd count throws IndexOutOfRangeException when it reads the
		/// last value, and a repeated key keeps its last value.
		/// </summary>
		static Dictionary<string, object> Record(params string[] pairs)
		{
			var record = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2) record[pairs[i]] = pairs[i + 1];
			return record;
		}

		[Fact]
		public void The_installation_locations_come_from_transfer_tools_after_a_login()
		{
			// Module records are keyed by their id as a string, matching the record's own "id"
			// field.
			m_hotProfile.Module("A001", "transfer_tools")["7"] = Record("id", "7", "name", "本社受付");
			m_hotProfile.Module("A001", "transfer_tools")["8"] = Record("id", "8", "name", "大阪支店");

			var token = new LoginTokenGetter().DoLogin(m_config);
			var locations = new InstillationlocationLoader { OutsideConfig = m_config }.Load(token).ToList();

			// The token carries the numeric id of the user that logged in.
			Assert.Equal(long.Parse(m_userId), token.UserId);
			// The string ids "7" and "8" come back as nullable ints.
			Assert.Equal(new int?[] { 7, 8 }, locations.Select(l => l.Id));
			Assert.Equal("本社受付", locations[0].Name);
		}

		[Fact]
		public void The_organization_tree_of_a_location_nests_its_departments_and_decodes_the_unassigned_users()
		{
			m_hotProfile.Module("A001", "transfer_tools")["7"] = Record("id", "7", "name", "本社受付");
			var departments = m_hotProfile.Module("A001", "departments");
			// Only department 1 belongs to location 7. Department 2 reaches it through parent_id,
			// and department 3 belongs to location 8, so it must be left out. The check_flg of "1"
			// surfaces as IsChecked true.
			departments["1"] = Record("id", "1", "name", "営業部", "transfer_tools_id", "7", "check_flg", "1");
			departments["2"] = Record("id", "2", "name", "第一課", "parent_id", "1");
			departments["3"] = Record("id", "3", "name", "総務部", "transfer_tools_id", "8");
			// A user with an empty department_ids list is expected under Unassigned, with its
			// default_tags entries decoded into DefaultTag.
			m_hotProfile.Module("A001", "users")["20"] = new Dictionary<string, object>
			{
				["id"] = "20", ["enabled"] = true, ["department_ids"] = new List<int>(), ["code"] = "hanako", ["name"] = "鈴木 花子",
				["business_card_private_flg"] = true,
				["default_tags"] = new[] { new Dictionary<string, object> { ["id"] = 5, ["name"] = "展示会", ["user_name"] = "鈴木 花子", ["tag_code"] = 3 } },
			};

			var organizations = new OrganizationTreeLoader { OutsideConfig = m_config }.Load(7);

			var sales = Assert.Single(organizations.Departments);
			Assert.Equal(("営業部", true), (sales.Name, sales.IsChecked));
			Assert.Equal("第一課", Assert.Single(sales.ChildOrganizations).Name);
			var owner = Assert.Single(organizations.Unassigned.CardOwners);
			Assert.Equal(("hanako", "鈴木 花子"), (owner.Code, owner.Name));
			Assert.Empty(owner.DepartmentIds);
			Assert.True(owner.BusinessCardPrivateFlg);
			Assert.Equal("展示会", Assert.Single(owner.DefaultTag).Name);
		}

		[Fact]
		public void A_location_that_is_not_in_the_users_list_is_refused_before_the_departments_are_asked()
		{
			m_hotProfile.Module("A001", "transfer_tools")["7"] = Record("id", "7", "name", "本社受付");

			// Location 99 is absent from transfer_tools and no departments are seeded, so the
			// loader must throw LocationNotFoundException.
			Assert.Throws<LocationNotFoundException>(() => new OrganizationTreeLoader { OutsideConfig = m_config }.Load(99));
		}

		[Fact]
		public void The_user_details_are_read_for_the_logged_in_user()
		{
			// Keyed by the logged-in user's id, so the loader finds this record through the token.
			m_hotProfile.Module("A001", "users")[m_userId] = new Dictionary<string, object>
			{
				["id"] = m_userId, ["code"] = "taro", ["name"] = "山田 太郎", ["authority_kbn"] = 2, ["role_ids"] = new[] { 1, 3 }, ["enable_flg"] = true,
			};

			var token = new LoginTokenGetter().DoLogin(m_config);
			var user = new UserDetailsLoader().Load(m_config, token);

			Assert.Equal(("taro", "山田 太郎", 2), (user.Code, user.Name, user.AuthorityKbn));
			Assert.Equal(new[] { 1, 3 }, user.RoleIds);
		}

		[Fact]
		public void Temporary_tags_are_sent_parents_first_and_their_ids_replaced_in_tag_ids()
		{
			// Unsent tags carry negative ids. The child is added before its parent, and one tag is
			// left unselected. The assertions show all three are sent whether selected or not,
			// with the parent first.
			var parent = new TagViewModel { Id = -1, Name = "展示会", ShareType = ShareType.Publish, IsSelected = true };
			var child = new TagViewModel { Id = -2, Name = "2024秋", ShareType = ShareType.Private, Parent = parent, IsSelected = true };
			var unselected = new TagViewModel { Id = -3, Name = "未使用" };
			var temporaryTags = TemporaryTags.Instance;
			temporaryTags.Add(child);
			temporaryTags.Add(parent);
			temporaryTags.Add(unselected);
			var data = new BusinessCardAdditionalDataListCustom();
			// tag_ids mixes one existing id, 5, with the three temporary ids.
			data.Data.Add(new BusinessCardAdditionalDataCustom { Name = "tag_ids", Text = "5,-1,-2,-3", Value = "5,-1,-2,-3" });

			new TemporaryTagSender { BcOutsideConfig = m_config }.SendAndModifyIds(long.Parse(m_userId), temporaryTags, data);

			var tags = m_hotProfile.Module("A001", "business_cards/tags").Values.ToDictionary(t => (string)t["name"]);
			Assert.Equal(new[] { "展示会", "2024秋", "未使用" }.OrderBy(n => n), tags.Keys.OrderBy(n => n));
			// Publish is stored as tag_code "2" and Private as "3", and each tag is stored under
			// the sending user's id.
			Assert.Equal(("2", m_userId), ((string)tags["展示会"]["tag_code"], (string)tags["展示会"]["user_id"]));
			// The child's parent_tag_id is the id the server gave its parent, which only works
			// because the parent was sent first.
			Assert.Equal(("3", tags["展示会"]["id"]), (tags["2024秋"]["tag_code"], tags["2024秋"]["parent_tag_id"]));
			// -1 and -2 are replaced by the new server ids, while -3 is dropped from the list.
			// Text is kept equal to Value.
			Assert.Equal("5," + tags["展示会"]["id"] + "," + tags["2024秋"]["id"], data.Data[0].Value);
			Assert.Equal(data.Data[0].Value, data.Data[0].Text);
			// Sending empties the shared TemporaryTags singleton.
			Assert.Empty(temporaryTags);
		}
	}
}
