/*
 * Runs the text converter plugins with the settings shipped in the converters sample. Each test
 * copies that sample into a temp home, picks a module from textconverter-modules.txt by key, can
 * swap its config file, and loads it through StringFormatter.LoadConverter with a
 * MemoryIndexManager. Convert wraps ConvertText and returns its result; the text is passed by ref,
 * so its rewritten value is checked. Fields flattens whatever the converter added to the document
 * as "name=value" pairs joined by ";". Converters that call a geocoding server get a
 * GeocodingStandIn whose base URL replaces the address in their settings file, and its Requests
 * list shows which look-ups reached the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using About.Tests.Core;
using AboutPlugin;
using StandIns;
using Xunit;

namespace About.Tests.TextConverter
{
    // The converters log through the static LogWriter: keep them out of the way of the log tests.
    [Collection("StaticLogs")]
    public class TextConverterTests
    {
        /// <summary>
        /// Holds extra files that some tests copy into the home, such as index-module.txt and
        /// invalid settings.
        /// </summary>
        static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "TextConverter");

        /// <summary>A fresh copy of samples/converters (the converters' settings as shipped) in a temp folder.</summary>
        static string SampleHome()
        {
			// Every call returns a new copy, so files a test writes into the home (hlcid.csv, the
			// geometry cache, edited settings) never reach another test.
			return Samples.Copy("converters");
        }


        /// <summary>The module of key in the home's textconverter-modules.txt, created and loaded by the core.</summary>
        static ITextConverter Load(string home, string key, string config = null)
        {
            var cm = new SimpleConfigManager(home);
            // Single throws if the key is missing or appears twice in textconverter-modules.txt.
            var module = ((List<PluginModule>)cm.Deserialize(typeof(List<PluginModule>), "textconverter-modules.txt")).Single(m => m.Key == key);
            // Only the module's Config name is replaced; the named file is then looked up in the
            // home and may not exist, as the fallback test uses.
            if (config != null) module.Config = config;
            return StringFormatter.LoadConverter(module, cm, new MemoryIndexManager());
        }

        static IAboutDocument Doc(params string[] nameValues)
        {
            var doc = new CommonInternalDocument();
            // The condition i + 1 < length drops a trailing name that has no value, instead of
            // reading past the end.
            for (int i = 0; i + 1 < nameValues.Length; i += 2) doc.Add(new CommonInternalField(nameValues[i], nameValues[i + 1]));
            return doc;
        }

        static string Fields(IAboutDocument doc) => string.Join(";", doc.Fields.Select(f => f.Name + "=" + f.Value));

        static bool Convert(ITextConverter converter, IAboutDocument doc, FormatInfo fi, ref string text)
        {
            // The match flag is required by ConvertText but is never checked by these tests.
            bool match = false;
            return converter.ConvertText(doc, null, null, fi, ref text, ref match);
        }

        /// <summary>
        /// For PersonalInformation, each character of Old is replaced by the character at the same
        /// place in New: digits become asterisks while letters, spaces and hyphens stay. The two
        /// Normalization rows rewrite the text yet return false, so the flag does not report
        /// whether the text changed.
        /// </summary>
        [Theory]
        [InlineData("MD5Hash", null, null, "abc", "900150983cd24fb0d6963f7d28e17f72", true)]
        [InlineData("PersonalInformation", "0123456789", "**********", "Tel 03-1234", "Tel **-****", true)]
        [InlineData("TwoByteText", null, null, "ＡＢＣ　１２３", "ABC 123", true)]
        [InlineData("AlphanumericSymbolOneByte", null, null, "ＡＢＣ１２３〜＠", "ABC123~＠", true)]
        [InlineData("Normalization", null, null, "ＡＢＣ　商事（株）", "エービーシー商事", false)]
        [InlineData("Normalization", null, null, "XYZ ㈱", "XYZ株式会社", false)]
        public void Converter_rewrites_the_text(string key, string old, string @new, string text, string expected, bool converted)
        {
            var converter = Load(SampleHome(), key);

            // The key is both the module key and FormatInfo.Type.
            Assert.Equal(converted, Convert(converter, Doc(), new FormatInfo { Type = key, Old = old, New = @new }, ref text));
            Assert.Equal(expected, text);
        }

        /// <summary>
        /// For SplitString, Text is the separator and New is the field name: "a,,b,c" drops the
        /// empty part, adds Part=a and Part=b, and leaves "c" as the text. Department numbers its
        /// fields from the Text prefix. DictionaryText with no New adds no field and cuts the text
        /// to the first match. Mind adds fields but returns false.
        /// </summary>
        [Theory]
        [InlineData("SplitString", ",", "Part", "a,,b,c", "c", true, "Part=a;Part=b")]
        [InlineData("Department", "Dept", null, "営業本部 第一営業部第二課", "営業本部 第一営業部第二課", true, "Dept1=営業本部;Dept2=第一営業部;Dept3=第二課")]
        [InlineData("DictionaryText", "都道府県", "Pref", "東京都と大阪府", "東京都と大阪府", true, "Pref=東京都;Pref=大阪府")]
        [InlineData("DictionaryText", "都道府県", null, "東京都と大阪府", "東京都", true, "")]
        [InlineData("SplitWords", "名詞", "Word", "東京で会議資料", "東京で会議資料", true, "Word=東京;Word=会議資料")]
        [InlineData("Mind", "肯定", "Mind", "品質が良いので賛成", "品質が良いので賛成", false, "Mind=良い;Mind=賛成")]
        [InlineData("DependencyParsing", "係り受け", "Dep", "価格が安いが品質が良い", "価格が安いが品質が良い", true, "Dep=価格が安い;Dep=品質が良い")]
        public void Converter_adds_fields_from_the_text(string key, string fiText, string fiNew, string text, string expected, bool converted, string fields)
        {
            var converter = Load(SampleHome(), key);
            var doc = Doc();

            Assert.Equal(converted, Convert(converter, doc, new FormatInfo { Type = key, Text = fiText, New = fiNew }, ref text));
            Assert.Equal(expected, text);
            Assert.Equal(fields, Fields(doc));
        }

        [Fact]
        public void DataCompareConverter_reports_unmatched_fields_and_compares_joined_values()
        {
            var converter = Load(SampleHome(), "DataCompare");
            // The pair Old1/New1 is equal, Old2/New2 differs, and Old3 is empty while New3 is not.
            var doc = Doc("Old1", "x", "New1", "x", "Old2", "y", "New2", "z", "Old3", "", "New3", "q");
            string text = null;

            // Old and New are comma lists paired by position. The text becomes the New names of
            // the unmatched pairs, and each Old field gets a Result_ field: empty when equal, 不一致
            // when different, OLDなし when the old value is empty.
            Assert.True(Convert(converter, doc, new FormatInfo { Text = "ReportUnmatch", Old = "Old1,Old2,Old3", New = "New1,New2,New3" }, ref text));
            Assert.Equal("New2,New3", text);
            Assert.Equal(new[] { "", "不一致", "OLDなし" }, new[] { doc.Get("Result_Old1"), doc.Get("Result_Old2"), doc.Get("Result_Old3") });

            // ReportCompare compares the joined Old values with the joined New values: x then y
            // against x then z. They first differ at y and z, which the converter reports as NEW
            // being larger.
            Assert.True(Convert(converter, doc, new FormatInfo { Text = "ReportCompare", Old = "Old1,Old2", New = "New1,New2" }, ref text));
            Assert.Equal("NEWが大きい", text);
        }

        [Fact]
        public void HotProfileMeishiExchangeDateConverter_writes_the_exchange_date_of_a_handwritten_note_into_the_index()
        {
            var app = new IndexApplication();
            app.Load(SampleHome());
            app.CreateDocumentIndex(null);

            // The sample index holds a single document that matches name:docs.
            var doc = app.IndexManager.CreateSearcher().Query("name:docs", "", false).Documents.Single();
            Assert.Equal("2024/03/05", doc.Get("CardExchangeDate"));
        }

        [Fact]
        public void HlcIdConverter_gives_stable_ids_kept_in_its_output_file()
        {
            var home = SampleHome();
            var converter = Load(home, "HlcId");
            string a = null, b = null, again = null;
            // Each distinct Company/Person pair gets the next six-digit id, and a repeated pair
            // gets its first id again.
            Convert(converter, Doc("Company", "A社", "Person", "山田"), new FormatInfo(), ref a);
            Convert(converter, Doc("Company", "B社", "Person", "佐藤"), new FormatInfo(), ref b);
            Convert(converter, Doc("Company", "A社", "Person", "山田"), new FormatInfo(), ref again);
            converter.UnloadPlugin();

            Assert.Equal(new[] { "000001", "000002", "000001" }, new[] { a, b, again });
            // The file is read after UnloadPlugin. Its first line has three comma-separated
            // columns and ends with the pair's id.
            Assert.Equal("1,17ef01a04467c456eb042a59d7483efe,000001", File.ReadAllLines(Path.Combine(home, "hlcid.csv"))[0]);

            // A new load reads the file back: known pairs keep their id, a new one takes the next number.
            var reloaded = Load(home, "HlcId");
            string b2 = null, c = null;
            Convert(reloaded, Doc("Company", "B社", "Person", "佐藤"), new FormatInfo(), ref b2);
            Convert(reloaded, Doc("Company", "C社", "Person", "田中"), new FormatInfo(), ref c);
            // The known pair keeps 000002, and the new pair continues from the highest number read
            // back.
            Assert.Equal(new[] { "000002", "000003" }, new[] { b2, c });
        }

        [Fact]
        public void GoogleGeometryConverter_adds_the_location_the_geocoding_server_gives()
        {
            var home = SampleHome();
            // The only address the geocoding server knows; any other address gets no result.
            var table = new Dictionary<string, double[]> { { "東京都千代田区丸の内1-9-1", new[] { 35.68, 139.76 } } };
            using (var host = new StandInHost(0, new GeocodingStandIn(table)))
            {
                var settings = Path.Combine(home, "googlegeometryconverter-settings.txt");
                // Points the copied settings at this host so the converter's requests reach
                // GeocodingStandIn.
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("http://127.0.0.1:8090/", host.BaseUrl));
                var converter = Load(home, "GoogleGeometry");
                var fi = new FormatInfo { Type = "GoogleGeometry", New = "Geometry" };
                var doc = Doc();
                var unknown = Doc();
                string text = "東京都千代田区丸の内1-9-1", other = "どこにもない住所";

                Assert.True(Convert(converter, doc, fi, ref text));
                Assert.True(Convert(converter, unknown, fi, ref other));
                // A fresh document with the known address again; it still gets its fields, but as
                // the request list shows, no third request is made.
                Assert.True(Convert(converter, Doc(), fi, ref text));

                // The location is added under New's name as "lat,lng", followed by separate Lat
                // and Lng fields.
                Assert.Equal("Geometry=35.68,139.76;Lat=35.68;Lng=139.76", Fields(doc));
                // An unknown address still returns true but adds no field.
                Assert.Equal("", Fields(unknown));
                // The second look-up of the known address comes from the converter's cache.
                Assert.Equal(new[] { "東京都千代田区丸の内1-9-1", "どこにもない住所" }, host.Get<GeocodingStandIn>().Requests);
            }
        }

        [Fact]
        public void GoogleGeometryConverterWithCache_answers_from_its_cache_index_on_the_next_load()
        {
            var home = SampleHome();
            var table = new Dictionary<string, double[]> { { "東京都千代田区丸の内1-9-1", new[] { 35.68, 139.76 } } };
            using (var host = new StandInHost(0, new GeocodingStandIn(table)))
            {
                // CacheCount 1: every answer goes to the cache index at once.
                var settings = Path.Combine(home, "googlegeometryconverterwithcache-settings.txt");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("http://127.0.0.1:8090/", host.BaseUrl)
                    .Replace("<CachePath>", "<CacheCount>1</CacheCount><CachePath>"));
                var fi = new FormatInfo { Type = "GoogleGeometryWithCache", New = "Geometry" };
                // Each run loads a new converter from the same home. The request list at the end
                // has only two entries, so the second run must answer both addresses from the
                // cache index the first run wrote.
                for (int run = 0; run < 2; run++)
                {
                    var converter = Load(home, "GoogleGeometryWithCache");
                    var doc = Doc();
                    var unknown = Doc();
                    // A full-width space separates the building name from the address.
                    string text = "東京都千代田区丸の内1-9-1　丸の内ビル", other = "どこにもない住所";

                    Assert.True(Convert(converter, doc, fi, ref text));
                    Assert.True(Convert(converter, unknown, fi, ref other));
                    // Unloaded at the end of each run before the next load reads the cache back.
                    converter.UnloadPlugin();
                    Assert.Equal("Geometry=35.68,139.76;Lat=35.68;Lng=139.76", Fields(doc));
                    Assert.Equal("", Fields(unknown));
                }
                // The address is asked for without the building name; ZERO_RESULTS is cached too.
                Assert.Equal(new[] { "東京都千代田区丸の内1-9-1", "どこにもない住所" }, host.Get<GeocodingStandIn>().Requests);
            }
        }

        [Fact]
        public void GoogleGeometryConverterWithCache_answers_from_the_cached_full_address_when_the_address_without_the_building_had_no_result()
        {
            var home = SampleHome();
            // Here only the full address with the building is known, so the look-up without the
            // building gets no result.
            var table = new Dictionary<string, double[]> { { "東京都千代田区丸の内1-9-1　丸の内ビル", new[] { 35.68, 139.76 } } };
            using (var host = new StandInHost(0, new GeocodingStandIn(table)))
            {
                var settings = Path.Combine(home, "googlegeometryconverterwithcache-settings.txt");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("http://127.0.0.1:8090/", host.BaseUrl)
                    .Replace("<CachePath>", "<CacheCount>1</CacheCount><CachePath>"));
                var fi = new FormatInfo { Type = "GoogleGeometryWithCache", New = "Geometry" };
                var converter = Load(home, "GoogleGeometryWithCache");
                var first = Doc();
                var second = Doc();
                string text = "東京都千代田区丸の内1-9-1　丸の内ビル", again = text;

                Assert.True(Convert(converter, first, fi, ref text));
                // The second call is answered from the cache, so the two calls make only the two
                // requests asserted below.
                Assert.True(Convert(converter, second, fi, ref again));
                converter.UnloadPlugin();
                Assert.Equal("Geometry=35.68,139.76;Lat=35.68;Lng=139.76", Fields(first));
                Assert.Equal("Geometry=35.68,139.76;Lat=35.68;Lng=139.76", Fields(second));
                // Requests are listed in order: first the address without the building, then,
                // after that gave no result, the full address.
                Assert.Equal(new[] { "東京都千代田区丸の内1-9-1", "東京都千代田区丸の内1-9-1　丸の内ビル" }, host.Get<GeocodingStandIn>().Requests);
            }
        }

        [Fact]
        public void MeishiAdditionalDataConverter_adds_the_request_s_additional_data_the_document_lacks()
        {
            var converter = Load(SampleHome(), "MeishiAdditionalData");
            // The sample holds additional data for R0001 but none for R0002.
            var doc = Doc("RequestId", "R0001", "note", "既存のメモ");
            var other = Doc("RequestId", "R0002");
            string text = "R0001", otherText = "R0002";

            Assert.True(Convert(converter, doc, new FormatInfo(), ref text));
            Assert.False(Convert(converter, other, new FormatInfo(), ref otherText));
            // The existing note is kept and the missing trade_on field is added.
            Assert.Equal("RequestId=R0001;note=既存のメモ;trade_on=2024/03/05", Fields(doc));
            // With no data for R0002, the converter returns false and leaves the document
            // unchanged.
            Assert.Equal("RequestId=R0002", Fields(other));
        }

        [Fact]
        public void A_field_format_in_the_application_settings_runs_the_converter_it_names()
        {
            var home = SampleHome();
            // This index-module.txt gives field formats that name the converters checked below.
            File.Copy(Path.Combine(DataDir, "index-module.txt"), Path.Combine(home, "index-module.txt"));
            var app = new IndexApplication();
            app.Load(home);
            app.CreateDocumentIndex(null);

            // The application indexes into a MemoryIndexManager holding exactly one document.
            var doc = ((MemoryIndexManager)app.IndexManager).Documents.Single();
            Assert.Equal("エービーシー商事", doc.Get("CompanyNormalized"));
            Assert.Equal("000001", doc.Get("HlcId"));
            Assert.Equal(new[] { "営業本部", "第一営業部", "第二課" }, new[] { doc.Get("Dept1"), doc.Get("Dept2"), doc.Get("Dept3") });
            // MD5Hash writes a hex digest, which is 32 characters long.
            Assert.Equal(32, doc.Get("Hash").Length);
            Assert.Equal("2024/03/05", doc.Get("trade_on"));
        }

        /// <summary>
        /// With no settings file, AlphanumericSymbolOneByte still converts using its defaults,
        /// while DictionaryText has no dictionary, returns false and leaves the text as it was.
        /// </summary>
        [Theory]
        [InlineData("AlphanumericSymbolOneByte", "ＡＢＣ＠", "ABC@", true)]
        [InlineData("DictionaryText", "東京都", "東京都", false)]
        public void Without_its_settings_file_a_converter_falls_back(string key, string text, string expected, bool converted)
        {
            // The config names a file that is not in the home.
            var converter = Load(SampleHome(), key, "missing-settings.txt");

            Assert.Equal(converted, Convert(converter, Doc(), new FormatInfo { Type = key, Text = "都道府県" }, ref text));
            Assert.Equal(expected, text);
        }

        [Fact]
        public void AlphanumericSymbolOneByteConverter_refuses_settings_that_fail_validation()
        {
            var home = SampleHome();
            // The invalid settings file is copied into the home under its own name so it can be
            // named as the config.
            File.Copy(Path.Combine(DataDir, "invalid-symbol-settings.txt"), Path.Combine(home, "invalid-symbol-settings.txt"));

            // ThrowsAny accepts any exception type; only the message must contain the
            // settings-error phrase.
            var e = Assert.ThrowsAny<Exception>(() => Load(home, "AlphanumericSymbolOneByte", "invalid-symbol-settings.txt"));
            Assert.Contains("設定に不備があります", e.Message);
        }
    }
}
