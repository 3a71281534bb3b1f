using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using AboutRestResponse.API;
using AboutRestResponse.Applications;
using AboutRestResponse.Auth;
using AboutRestResponse.Indexes;
using StandIns;
using Xunit;

namespace About.Tests.RestResponse
{
    public class RestResponseTests
    {
        [Fact]
        public void UrlCreator_builds_the_search_urls_with_every_option_and_reads_base_and_format_back()
        {
            var urls = new UrlCreator("https://host/RestService.svc/v1", DataFormat.JSON, "") { SessionID = "S 1/+" };

            string search = urls.CreateIndexSearchUrl("名刺", "scan", "name:山田", "date", true, 20, 10, "name", "date");
            Assert.Equal("https://host/RestService.svc/v1/indexes/%e5%90%8d%e5%88%ba/scan.json?text=name%3a%e5%b1%b1%e7%94%b0&sort=date"
                + "&reverse=True&start_index=20&page=10&fields=name%2cdate&session_id=S+1%2f%2b", search);
            Assert.Equal("https://host/RestService.svc/v1/indexes/app/alerts/a.txt.json?text=*%3a*&sort=&reverse=False&start_index=0&page=0&fields=&session_id=S+1%2f%2b",
                urls.CreateIndexSearchWithAlertUrl("a.txt", "app", null, "*:*", null, false, 0, 0));
            // The password travels as the SHA-1 hex of its UTF-8 bytes.
            Assert.Equal("https://host/RestService.svc/v1/auth/taro/auth_key.json?password=5baa61e4c9b93f3f0682250b6cf8331b7ee68fd8",
                urls.CreateAuthUrl("taro", "password"));

            var back = new UrlCreator(search);
            Assert.Equal("https://host/RestService.svc/v1", back.BaseUrl);
            Assert.Equal("json", back.Format);
        }

        static T Get<T>(string url, DataFormat format)
        {
            using (var client = new WebClient())
            using (var stream = new MemoryStream(client.DownloadData(url)))
                return (T)(format == DataFormat.JSON
                    ? new DataContractJsonSerializer(typeof(T)).ReadObject(stream)
                    : new DataContractSerializer(typeof(T)).ReadObject(stream));
        }

        static StandInHost NewService()
        {
            var host = new StandInHost(0, new RestServiceStandIn());
            var service = host.Get<RestServiceStandIn>();
            service.AddUser("taro", "秘密pass");
            service.AddApplication("meishi", "名刺");
            service.AddApplication("scan", "スキャン名刺", "meishi");
            service.AddApplication("crm", "顧客");
            service.AddDocument("scan", "box1", "name", "山田", "date", "2024-03-01", "company", "ABC");
            service.AddDocument("scan", "box1", "name", "佐藤", "date", "2024-01-15", "company", "XYZ");
            service.AddDocument("scan", "box1", "name", "山田", "date", "2024-02-10", "company", "DEF");
            service.AddDocument("scan", "box2", "name", "山田", "date", "2024-04-01", "company", "GHI");
            return host;
        }

        [Theory]
        [InlineData(DataFormat.JSON)]
        [InlineData(DataFormat.XML)]
        public void Response_classes_read_the_services_auth_applications_and_paged_search_replies(DataFormat format)
        {
            using (var host = NewService())
            {
                var urls = new UrlCreator(host.BaseUrl + "RestService.svc/v1", format, "");
                Authentication auth = Get<Authentication>(urls.CreateAuthUrl("taro", "秘密pass"), format);
                Assert.True(auth.is_enabled);
                Assert.True(auth.expires > DateTime.UtcNow);
                urls.SessionID = auth.session_id;
                Assert.Equal(auth.session_id, Get<Authentication>(urls.CreateSessionUrl("taro"), format).session_id);

                Application root = Get<Application>(urls.CreateApplicationUrl(), format);
                Assert.Equal(new[] { "meishi", "crm" }, root.applications.Select(a => a.app_id));
                Application scan = root.applications[0].applications.Single();
                Assert.Equal(new object[] { "scan", "スキャン名刺", 4L }, new object[] { scan.app_id, scan.app_title, scan.document_count });
                Assert.Equal("scan", Get<Application>(urls.CreateApplicationUrl("scan"), format).app_id);

                // name = 山田 in box1, newest first, one per page, only name and date.
                SearchResult first = Get<SearchResult>(urls.CreateIndexSearchUrl("scan", "box1", "name:山田", "date", true, 0, 1, "date", "name"), format);
                Assert.Equal(2, first.searched_total_count);
                Assert.Equal("1", first.indexes.Single().id);
                Assert.Equal(new[] { "date=2024-03-01", "name=山田" }, first.indexes[0].fields.Select(f => f.name + "=" + f.value));
                Assert.True(first.next_result);
                Assert.Equal(1, first.next_start_index);
                Assert.Equal(new[] { "date", "name" }, first.search_metadata.fields);

                SearchResult second = Get<SearchResult>(first.next_url, format);
                Assert.Equal("3", second.indexes.Single().id);
                Assert.False(second.next_result);
                Assert.Equal(4, Get<SearchResult>(urls.CreateIndexSearchUrl("scan", null, "*:*", null, false, 0, 0), format).indexes.Count);
            }
        }
    }
}
