/*
 * Drives MdCardReader through its MdCardOcr7 engine on the card images bundled under
 * Data/MediaDrive. One test reads a card by path and another by bytes and checks the fields of the
 * single result that each read gives. The other test swaps in a subclass of MdCardOcr7 that
 * records the auto-rotation setting at every read, to follow the retry sequence when nothing is
 * recognised. Each test works in its own new temp folder, set on the reader with SetOutputPath
 * before reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AboutMediaDrive;
using Xunit;

namespace About.Tests.MediaDrive
{
    // MdCardReader logs through the static LogWriter: keep it out of the way of the log tests.
    [Collection("StaticLogs")]
    public class MdCardReaderTests
    {
        /// <summary>
        /// The test data copied beside the test assembly.
        /// </summary>
        static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "MediaDrive");

        static string NewDir()
        {
            // A fresh folder under about-tests in the temp path; it is not removed afterwards.
            var dir = Path.Combine(Path.GetTempPath(), "about-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void GetOcrResultList_reads_a_card_from_a_path_and_one_from_bytes_into_the_result_lines_properties()
        {
            var output = NewDir();
            // The engine recognises an image from the text beside it; images sent as bytes land in the output folder.
            File.Copy(Path.Combine(DataDir, "card2.txt"), Path.Combine(output, "card2.txt"));
            using (var reader = new MdCardReader())
            {
                reader.SetOutputPath(output);
                var first = reader.GetOcrResultList(Path.Combine(DataDir, "card1.png"), "card1.png", false, false, true);
                // The bytes overload gets the file contents and a name; the reader saves them as
                // card2.png in the output folder, which is checked below.
                var second = reader.GetOcrResultList(File.ReadAllBytes(Path.Combine(DataDir, "card2.png")), "card2.png", true, true, true);

                Assert.Single(first);
                Assert.Equal(new[] { "山田 太郎", "山田", "太郎", "ABC株式会社", "営業部", "部長", "100-0001" },
                    new[] { first[0].FullName, first[0].FamilyName, first[0].FirstName, first[0].Company, first[0].Organization, first[0].Post, first[0].ZipCode1 });
                Assert.Equal("yamada@example.com", first[0].Email);
                // A field the card does not fill is an empty string, not null.
                Assert.Equal("", first[0].Country3);
                Assert.Single(second);
                Assert.Equal(new[] { "佐藤", "花子", "XYZ商事株式会社", "530-0001", "090-1111-2222", "日本" },
                    new[] { second[0].FamilyName, second[0].FirstName, second[0].Company, second[0].ZipCode1, second[0].MobilePhone, second[0].Country1 });
                Assert.True(File.Exists(Path.Combine(output, "card2.png")));
            }
        }

        /// <summary>
        /// Records, at each RcgCard call, the last value passed to SetAutoRotation; both overrides
        /// still call the base engine.
        /// </summary>
        class RotationRecordingOcr : MdCardOcr7
        {
            bool m_rotation;
            public readonly List<bool> RotationAtEachRead = new List<bool>();
            public override void SetAutoRotation(bool bValue) { m_rotation = bValue; base.SetAutoRotation(bValue); }
            public override int RcgCard(string lpSrcFilePathName, string lpOutputFileName, int nRcgMode)
            {
                RotationAtEachRead.Add(m_rotation);
                return base.RcgCard(lpSrcFilePathName, lpOutputFileName, nRcgMode);
            }
        }

        [Fact]
        public void GetOcrResultList_retries_once_with_correction_off_then_raises_MediaDriveException()
        {
            var output = NewDir();
            // An image with nothing recognisable: no text beside it.
            var image = Path.Combine(output, "blank.png");
            // A copy of card1.png under a new name has no matching text beside it in output, so
            // the engine finds nothing on it.
            File.Copy(Path.Combine(DataDir, "card1.png"), image);
            using (var reader = new MdCardReader())
            {
                var ocr = new RotationRecordingOcr();
                // The recording engine is assigned to the reader, so its RcgCard calls are the
                // ones recorded.
                reader.MdCardOcr7 = ocr;
                reader.SetOutputPath(output);

                var ex = Assert.Throws<MediaDriveException>(() => reader.GetOcrResultList(image, "blank.png", false, false, true));
                Assert.Contains("blank.png", ex.Message);
                // Two reads: the first with auto-rotation on, then one retry with it off, after
                // which the exception carries the image name.
                Assert.Equal(new[] { true, false }, ocr.RotationAtEachRead);
            }
        }
    }
}
