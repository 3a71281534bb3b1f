/*
 * Tests the AboutUtil helpers. The rotating LogWriter and the daily MeishiLogWriter read
 * XML-serialized LogConfiguration files that the tests write beside the AboutUtil assembly. Also
 * covered are RegisteredLog, TextEncrypter, ImageConvertUtil, attribute-driven entity validation,
 * command-line parsing and reading the update tool's result file. Tests that need files get their
 * own GUID-named folder under the temp path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using AboutUtil;
using AboutUtil.UpdateTool;
using Xunit;

namespace About.Tests.AboutUtil
{
    // LogWriter and MeishiLogWriter are static: their tests must not run in parallel with each other.
    [Collection("StaticLogs")]
    public class AboutUtilTests
    {
        /// <summary>
        /// ReadConfig and Init receive only a file name, so settings files go to the folder of the
        /// assembly that holds LogWriter.
        /// </summary>
        static string BinDir => Path.GetDirectoryName(typeof(LogWriter).Assembly.Location);

        static string NewDir()
        {
            // A new GUID per call keeps tests from sharing or overwriting each other's files.
            var dir = Path.Combine(Path.GetTempPath(), "about-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void WriteSettings(string fileName, LogConfiguration config)
        {
            using (var stream = File.Create(Path.Combine(BinDir, fileName)))
                new XmlSerializer(typeof(LogConfiguration)).Serialize(stream, config);
        }

        [Fact]
        public void LogWriter_reads_its_settings_filters_by_level_and_rotates()
        {
            var dir = NewDir();
            // MaxSize 2048 with FileCount 2 drives the rotation check below; the filter drops
            // WriteException calls whose method is Quiet.Method.
            WriteSettings("test-log-settings.txt", new LogConfiguration
            {
                BaseName = "app", Level = LogLevel.DEBUG, MaxSize = 2048, FileCount = 2, LogDirectory = dir,
                FiltersForException = new List<LogFilterConfiguration> { new LogFilterConfiguration { Method = "Quiet.Method" } }
            });
            LogWriter.ReadConfig("test-log-settings.txt");
            // The current file is BaseName plus a three-digit index starting at 001, placed in
            // LogDirectory.
            Assert.Equal(Path.Combine(dir, "app_001.log"), LogWriter.GetLogFilePath());

            LogWriter.Write(LogLevel.Information, "written", "T.M");
            LogWriter.Write(LogLevel.Trace, "dropped", "T.M");
            LogWriter.WriteException("boom", new InvalidOperationException("bad"), "T.M");
            LogWriter.WriteException("filtered", new InvalidOperationException("bad"), "Quiet.Method");
            // The log is UTF-16 (Encoding.Unicode) and opens with a version header. Trace sits
            // below the DEBUG level and is dropped, and filtered exceptions are dropped.
            var text = File.ReadAllText(LogWriter.GetLogFilePath(), Encoding.Unicode);
            Assert.Contains("Version:", text);
            Assert.Contains("written (T.M)", text);
            Assert.DoesNotContain("dropped", text);
            Assert.Contains("[Exception] boom", text);
            Assert.DoesNotContain("filtered", text);

            // 60 lines of 40 characters come to at least 4800 bytes in UTF-16, well over 2048, so
            // rotation must create app_002 while the index stays bounded and never reaches
            // app_004.
            for (int i = 0; i < 60; i++) LogWriter.Write(LogLevel.Error, new string('x', 40), "T.M");
            Assert.True(File.Exists(Path.Combine(dir, "app_002.log")));
            Assert.False(File.Exists(Path.Combine(dir, "app_004.log")));
        }

        [Fact]
        public void LogWriter_without_settings_file_falls_back_to_the_callers_folder()
        {
            // Without a settings file, the log goes to the given assembly's folder and takes the
            // assembly's name, giving About.Tests_001.log.
            LogWriter.ReadConfig("no-such-log-settings.txt", typeof(AboutUtilTests).Assembly);
            var expected = Path.Combine(Path.GetDirectoryName(typeof(AboutUtilTests).Assembly.Location), "About.Tests_001.log");
            Assert.Equal(expected, LogWriter.GetLogFilePath());
        }

        [Fact]
        public void MeishiLogWriter_writes_daily_tsv_lines_and_removes_old_files()
        {
            var dir = NewDir();
            // A file dated far outside RetainDays 30 that Init should delete.
            var old = Path.Combine(dir, "mcenter_20000101.txt");
            File.WriteAllText(old, "old");
            WriteSettings("test-mcenter-settings.txt", new LogConfiguration { BaseName = "mcenter", LogDirectory = dir, RetainDays = 30, Level = LogLevel.Normal });
            MeishiLogWriter.Init("test-mcenter-settings.txt");
            // Each line has a leading column, skipped in the check, before the caller's values.
            // Unfilled trailing slots stay empty, so both the short and the long call give nine
            // tab-separated columns.
            MeishiLogWriter.Write("batch", "main", "start", "00:00:01", "R1");
            MeishiLogWriter.Write("batch", "main", "end", "00:00:02", "R1", 3, 1);

            Assert.False(File.Exists(old));
            var lines = File.ReadAllLines(Path.Combine(dir, "mcenter_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), Encoding.Unicode);
            Assert.Equal(2, lines.Length);
            Assert.Equal(new[] { "batch", "main", "end", "00:00:02", "R1", "3", "1", "" }, System.Linq.Enumerable.Skip(lines[1].Split('\t'), 1));
            Assert.Equal(9, lines[0].Split('\t').Length);
        }

        [Fact]
        public void RegisteredLog_saves_keys_that_load_reads_back()
        {
            var path = Path.Combine(NewDir(), "registered.txt");
            // Save appends one key per call; Load, passed a null dictionary, creates one holding
            // the keys in the order saved.
            RegisteredLog.Save(path, "ID-1");
            RegisteredLog.Save(path, "ID-2");
            Dictionary<string, string> keys = null;
            RegisteredLog.Load(path, ref keys);
            Assert.Equal(new[] { "ID-1", "ID-2" }, keys.Keys);
        }

        [Fact]
        public void TextEncrypter_round_trip()
        {
            // The encrypted text must differ from the input and decrypt back to it, including
            // non-ASCII characters.
            var secret = TextEncrypter.EncryptString("パスワード123");
            Assert.NotEqual("パスワード123", secret);
            Assert.Equal("パスワード123", TextEncrypter.DecryptString(secret));
        }

        [Fact]
        public void ImageConvertUtil_converts_format_and_size()
        {
            var dir = NewDir();
            var input = Path.Combine(dir, "card.png");
            using (var bmp = new Bitmap(40, 20)) bmp.Save(input, ImageFormat.Png);
            // With size 10, a 40×20 PNG becomes a 10×5 JPEG, keeping the 2:1 ratio, and the result
            // has a .jpg extension in dir. A missing input returns an empty string instead of
            // throwing.
            var output = ImageConvertUtil.Convert(input, dir, ImageFormat.Jpeg, 10);
            Assert.EndsWith(".jpg", output);
            using (var img = Image.FromFile(output))
            {
                Assert.Equal(new Size(10, 5), img.Size);
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
            }
            Assert.Equal(string.Empty, ImageConvertUtil.Convert(Path.Combine(dir, "missing.png"), dir, ImageFormat.Jpeg, 10));
        }

        /// <summary>
        /// One property per validation attribute, so the bad instance below can break each rule
        /// once.
        /// </summary>
        class Entity
        {
            [Path] public string Folder { get; set; }
            [Uri] public string Url { get; set; }
            [Any] public List<string> Items { get; set; }
        }

        [Fact]
        public void EntityValidator_reports_each_broken_rule()
        {
            var good = new Entity { Folder = "a/b", Url = "http://127.0.0.1/x", Items = new List<string> { "1" } };
            Assert.False(ValidationHelper.ValidateEntity(good).HasError);
            var bad = new Entity { Folder = null, Url = "relative/x", Items = new List<string>() };
            // A null path, a relative URI and an empty list each add one error, for three in
            // total.
            Assert.Equal(3, new EntityValidator<Entity>().Validate(bad).Errors.Count);
        }

        [Fact]
        public void CommandLineParser_reads_boot_type_file_directory_and_culture()
        {
            var dir = NewDir();
            var file = Path.Combine(dir, "f.bin");
            File.WriteAllText(file, "");
            // Switches come as name/value pairs. Culture 1041 is read as an LCID and gives ja-JP,
            // and an unknown boot type name throws InvalidCommandlineException.
            var args = new CommandLineParser().Parse(new[] { "/bootType", "Scheduled", "/filePath", file, "/directory", dir, "/culture", "1041" });
            Assert.Equal(BootType.Scheduled, args.BootType);
            Assert.Equal(file, args.FileInfo.FullName);
            Assert.Equal("ja-JP", args.CultureInfo.Name);
            Assert.Throws<InvalidCommandlineException>(() => new CommandLineParser().Parse(new[] { "/bootType", "Sometimes" }));
        }

        [Fact]
        public void UpdateResultReader_reads_the_result_file()
        {
            var dir = NewDir();
            // The reader looks for updatetoolResult.xml, an XML-serialized UpdateResult, in the
            // given folder.
            using (var stream = File.Create(Path.Combine(dir, "updatetoolResult.xml")))
                new XmlSerializer(typeof(UpdateResult)).Serialize(stream, new UpdateResult { BeforeUpdateVersion = "1.0", AfterUpdateVersion = "1.1", ErrorMessage = "msiexec failed" });
            var result = UpdateResultReader.Read(new DirectoryInfo(dir));
            Assert.Equal("1.1", result.AfterUpdateVersion);
            Assert.Equal("msiexec failed", result.ErrorMessage);
        }
    }
}
