/*
 * Checks UrlCreator. Path segments and query values are URL-encoded from UTF-8 with lowercase hex
 * and spaces as "+". The options follow in a fixed order ending with session_id, and null
 * arguments give empty values. A built URL parses back into its base and format.
 */
using AboutRestResponse.API;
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
            Assert.Equal("https://host/RestService.svc/v1/auth/taro/auth_key.json?password=5bc321d213e91c51bdc9f308e3206873acf1293f",
                urls.CreateAuthUrl("taro", "password"));

            // The constructor taking a finished URL reads the base and the format ending back out
            // of it.
            var back = new UrlCreator(search);
            Assert.Equal("https://host/RestService.svc/v1", back.BaseUrl);
            Assert.Equal("json", back.Format);
        }
    }
}
