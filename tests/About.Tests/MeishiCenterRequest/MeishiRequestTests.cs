using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using AboutHotProfile.Util;
using HotProfile.MeishiCenter.Request;
using HotProfile.MeishiCenter.Request.Core;
using HotProfile.MeishiCenter.Request.Core.HotProfile;
using HotProfile.MeishiCenter.Request.Data;
using HotProfile.MeishiCenter.Request.Exceptions;
using HotProfile.MeishiCenter.Request.Logger;
using ICSharpCode.SharpZipLib.Zip;
using StandIns;
using Xunit;

namespace About.Tests.MeishiCenterRequest
{
    public class MeishiRequestTests : IDisposable
    {
        /// <summary>
        /// The SugarCrmStandIn is mounted under /scanserver/, matching the scan server ApiUrl
        /// below.
        /// </summary>
        readonly StandInHost m_host = new StandInHost(0, new MCenterStandIn(), new HotProfileStandIn(), new SugarCrmStandIn("/scanserver/"));
        readonly MCenterStandIn m_mcenter;
        readonly SugarCrmStandIn m_scanServer;
        readonly string m_scanUserId;
        readonly string m_userToken;
        /// <summary>
        /// Source images for TwoCards; the folder is deleted with its contents in Dispose.
        /// </summary>
        readonly DirectoryInfo m_images = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "meishi-images-" + Guid.NewGuid().ToString("N")));
        readonly RecordingLog m_log = new RecordingLog();

        public MeishiRequestTests()
        {
            m_mcenter = m_host.Get<MCenterStandIn>();
            m_scanServer = m_host.Get<SugarCrmStandIn>();
            m_scanUserId = m_scanServer.AddUser("scan-user", "scan-pass");
            m_host.Get<HotProfileStandIn>().AddUser("C001", "u001", "u-pass");
            m_userToken = new HotProfileSession().Login(m_host.BaseUrl + "hotprofile/api/v1/", "C001", "u001", "u-pass").UserToken;
            MeishiRequest.Current.Config = new MeishiRequestConfig
            {
                ApplicationType = ApplicationType.MeishiTransferTool,
                ServiceName = "HOT Profile",
                HotProfileConnectionConfig = new HotProfileConnectionConfig
                {
                    ApiUrl = new Uri(m_host.BaseUrl + "hotprofile-mcenter/"), CompanyCode = "C001", CompanyName = "Example Co.",
                    UserCode = "u001", UserId = "42", UserToken = m_userToken,
                },
                ScanServerConnectionConfig = new ScanServerConnectionConfig
                {
                    ApiUrl = new Uri(m_host.BaseUrl + "scanserver/service/v2/rest.php"), UserCode = "scan-user", Password = "scan-pass",
                },
            };
            // LogService.Current is shared state, so Dispose resets the delegate and later tests
            // do not log into this instance.
            LogService.Current.Delegate = m_log;
        }

        public void Dispose()
        {
            LogService.Current.Delegate = null;
            m_host.Dispose();
            m_images.Delete(true);
        }

        [Fact]
        public async Task RunAsync_uploads_two_cards_as_a_zip_to_MCenter_and_registers_the_request_on_the_scan_server()
        {
            await MeishiRequest.Current.RunAsync(TwoCards());

            var upload = Assert.Single(m_mcenter.Requests);
            var stored = Assert.Single(m_mcenter.Files);
            // The upload's hash is the MD5 of the bytes MCenter stored, so the file arrived as it
            // was hashed.
            Assert.Equal(MCenterStandIn.Md5(stored.Value), upload["request_file_md5_hash"]);
            Assert.Equal(new[] { "C001", "u001", m_userToken, "false" }, new[] { upload["company_code"], upload["code"], upload["user_token"], upload["privilege_flg"] });
            // The file name is ScannedProfile_, the company code, 17 digits and .zip.
            Assert.Matches(@"^ScannedProfile_C001_\d{17}\.zip$", upload["request_file"]);

            var zip = Unzip(stored.Value);
            // Images are renamed from RT00000001 onward in card order, front then back, keeping
            // each source extension: a-front.jpg becomes RT00000001.jpg and b-back.png becomes
            // RT00000004.png.
            Assert.Equal(new[] { "AdditionalData.xml", "ScannedImage/RT00000001.jpg", "ScannedImage/RT00000002.jpg", "ScannedImage/RT00000003.png",
                "ScannedImage/RT00000004.png", "ScannedProfile.csv", "request.json" }, zip.Keys.OrderBy(k => k, StringComparer.Ordinal));
            // Each image file holds its own source name, so its content shows which file went
            // where.
            Assert.Equal("a-back.jpg", Encoding.UTF8.GetString(zip["ScannedImage/RT00000002.jpg"]));
            Assert.Equal("b-front.png", Encoding.UTF8.GetString(zip["ScannedImage/RT00000003.png"]));
            // One CSV row per card, holding the owner id, the front and back paths with
            // backslashes, and DevideOption as 0 or 1; only the second card set DevideOption,
            // hence its 1.
            Assert.Equal(new[] { ",UpperSide,UnderSide,DevideOption", @"owner-1,ScannedImage\RT00000001.jpg,ScannedImage\RT00000002.jpg,0",
                @"owner-1,ScannedImage\RT00000003.png,ScannedImage\RT00000004.png,1" }, Text(zip["ScannedProfile.csv"]).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            var additional = XDocument.Parse(Text(zip["AdditionalData.xml"])).Root;
            Assert.Equal("1", additional.Element("Version").Value);
            // The trade_on entry of AdditionalDataList appears as a BusinessCardAdditionalData
            // element with its Name and Value.
            Assert.Equal("2024/03/01", additional.Descendants("BusinessCardAdditionalData").Single(d => d.Element("Name").Value == "trade_on").Element("Value").Value);

            var request = Assert.Single(m_scanServer.Entries("velmetix_request"));
            // The scan server entry points at the stored MCenter key and carries the uploaded file
            // name.
            Assert.Equal(stored.Key, request["image_file_path"]);
            Assert.Equal(upload["request_file"], request["name"]);
            Assert.Equal(m_scanUserId, request["assigned_user_id"]);
            // count is the number of cards, 2; RequestType.MC, PriorityHandWritten and
            // CameraType.MultiShot appear as mc, 1 and multi_shot, and oem_info is the
            // ServiceName.
            Assert.Equal(new[] { "2", "mc", "meishi_data_transfer_tool", "C001", "owner-1", "1", "multi_shot", "HOT Profile" },
                new[] { request["count"], request["request_type"], request["request_device"], request["customer_id"], request["owner_user_id"],
                    request["priority_hand_written"], request["camera_type"], request["oem_info"] });
            // Running is back to false once the run completes.
            Assert.False(MeishiRequest.Current.Running);
        }

        [Fact]
        public async Task An_MCenter_error_status_raises_FaildUploadFileException_with_that_status_after_the_retries()
        {
            // A 10-byte limit makes MCenter reject the upload with a size-over status.
            m_mcenter.MaxFileBytes = 10;

            var ex = await Assert.ThrowsAsync<FaildUploadFileException>(() => MeishiRequest.Current.RunAsync(TwoCards()));

            Assert.Equal(MCenterApiStatusCode.SizeOverRequestFile, ex.Parameter.StatusCode);
            Assert.Equal(CodePrefixType.HotProfile, ex.Parameter.CodePrefix);
            // The message begins with the code text for this HotProfile prefix and size-over
            // status.
            Assert.StartsWith("Code = h:200:413", ex.Message);
            // Three upload attempts in all, each rejected, so nothing is stored and no request is
            // registered.
            Assert.Equal(3, m_mcenter.Requests.Count);
            Assert.Empty(m_mcenter.Files);
            Assert.Empty(m_scanServer.Entries("velmetix_request"));
            // Running is cleared even when the run throws.
            Assert.False(MeishiRequest.Current.Running);
        }

        [Fact]
        public async Task A_second_RunAsync_while_one_runs_is_skipped_and_logged()
        {
            // The test relies on Hold keeping the first run in progress until Set is called below.
            m_mcenter.Hold.Reset();
            var first = MeishiRequest.Current.RunAsync(TwoCards());
            Assert.True(MeishiRequest.Current.Running);

            // The second call returns without uploading and logs the skip at Trace level.
            await MeishiRequest.Current.RunAsync(TwoCards());
            Assert.Contains(Tuple.Create(LogLevelType.Trace, "実行中なのでスキップしました。"), m_log.Lines);

            m_mcenter.Hold.Set();
            await first;
            // Only the first run reached MCenter and the scan server.
            Assert.Single(m_mcenter.Requests);
            Assert.Single(m_scanServer.Entries("velmetix_request"));
        }

        MeishiRequestData TwoCards()
        {
            // Writes a small file whose content is its own name and wraps it with a new random id.
            FileData Image(string name)
            {
                var file = new FileInfo(Path.Combine(m_images.FullName, name));
                File.WriteAllText(file.FullName, name);
                return new FileData(Guid.NewGuid().ToString(), file);
            }
            var data = new MeishiRequestData
            {
                RequestType = RequestType.MC,
                PriorityHandWritten = true,
                CameraType = CameraType.MultiShot,
                Owner = new Owner { Id = "owner-1", Name = "山田 太郎", Department = "営業部" },
                AdditionalDataList = new BusinessCardAdditionalDataList(),
            };
            data.AdditionalDataList.Data.Add(new BusinessCardAdditionalData { Name = "trade_on", Value = "2024/03/01" });
            data.MeishiImageFiles.Add(new MeishiImageData { Front = Image("a-front.jpg"), Back = Image("a-back.jpg") });
            // The second card sets DevideOption, written as 1 in ScannedProfile.csv.
            data.MeishiImageFiles.Add(new MeishiImageData { Front = Image("b-front.png"), Back = Image("b-back.png"), DevideOption = true });
            return data;
        }

        /// <summary>
        /// Reads every entry of the zip into memory, keyed by entry name; if a name repeats, the
        /// last content wins.
        /// </summary>
        static Dictionary<string, byte[]> Unzip(byte[] zip)
        {
            var entries = new Dictionary<string, byte[]>();
            using (var stream = new ZipInputStream(new MemoryStream(zip)))
                for (ZipEntry entry; (entry = stream.GetNextEntry()) != null;)
                {
                    var content = new MemoryStream();
                    stream.CopyTo(content);
                    entries[entry.Name] = content.ToArray();
                }
            return entries;
        }

        /// <summary>
        /// Text files in the zip may begin with a UTF-8 byte-order mark, which GetString keeps as
        /// U+FEFF, so it is trimmed before comparing.
        /// </summary>
        static string Text(byte[] bytes) => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

        /// <summary>
        /// Keeps each log call as a level and message pair; WriteException keeps only the
        /// exception's message.
        /// </summary>
        class RecordingLog : ILogServiceDelegate
        {
            public List<Tuple<LogLevelType, string>> Lines { get; } = new List<Tuple<LogLevelType, string>>();

            public void WriteLog(LogLevelType logLevel, string message, string source = "", string memberName = "", int line = 0)
            {
                // The lock guards the list because runs may log from other threads.
                lock (Lines) Lines.Add(Tuple.Create(logLevel, message));
            }

            public void WriteException(LogLevelType logLevel, Exception exception, string source = "", string memberName = "", int line = 0)
            {
                lock (Lines) Lines.Add(Tuple.Create(logLevel, exception.Message));
            }
        }
    }
}
