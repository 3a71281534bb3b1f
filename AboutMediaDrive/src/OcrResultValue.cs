/*
 * Holds the fields recognized from one business card. Each property with a LineNumber attribute is
 * filled by OcrResultReader from that line of the result file. CorrectedImagePath has no attribute
 * and is set by MdCardReader from a separate library call. The constructor starts eight properties
 * as empty strings, and the rest stay null until a file line sets them.
 */
namespace AboutMediaDrive
{
    /// <summary>
    ///【名刺認識DLL】 OCR結果バリュー
    /// </summary>
    public class OcrResultValue
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OcrResultValue()
        {
            // CorrectedImagePath is never read from the file, so it stays empty unless
            // MdCardReader assigns it.
            this.CorrectedImagePath = string.Empty;
            // Only these eight start empty; the others keep null when the file is short. For
            // example, a 10-line file sets FullName through Post and leaves ZipCode1 onward null.
            this.FamilyName = string.Empty;
            this.FirstName = string.Empty;
            this.FamilyNameKana = string.Empty;
            this.FirstNameKana = string.Empty;
            this.Company = string.Empty;
            this.CompanyKana = string.Empty;
            this.Organization = string.Empty;
        }

        #region Dump File Item
        /// <summary>
        /// The attribute value, not declaration order, decides which line a property gets. Because
        /// OcrResultReader looks up consecutive numbers from 1, the numbers must stay unique and
        /// without gaps, or reading fails at the first missing number.
        /// </summary>
        [LineNumber(LineNum = 1)]
        public string FullName { get; set; }
        [LineNumber(LineNum = 2)]
        public string FullNameKana { get; set; }
        [LineNumber(LineNum = 3)]
        public string FamilyName { get; set; }
        [LineNumber(LineNum = 4)]
        public string FamilyNameKana { get; set; }
        [LineNumber(LineNum = 5)]
        public string FirstName { get; set; }
        [LineNumber(LineNum = 6)]
        public string FirstNameKana { get; set; }
        [LineNumber(LineNum = 7)]
        public string Company { get; set; }
        [LineNumber(LineNum = 8)]
        public string CompanyKana { get; set; }
        [LineNumber(LineNum = 9)]
        public string Organization { get; set; }
        [LineNumber(LineNum = 10)]
        public string Post { get; set; }
        [LineNumber(LineNum = 11)]
        public string ZipCode1 { get; set; }
        [LineNumber(LineNum = 12)]
        public string FullAddress1 { get; set; }
        [LineNumber(LineNum = 13)]
        public string Prefecture1 { get; set; }
        [LineNumber(LineNum = 14)]
        public string City1 { get; set; }
        [LineNumber(LineNum = 15)]
        public string Address1 { get; set; }
        [LineNumber(LineNum = 16)]
        public string Building1 { get; set; }
        [LineNumber(LineNum = 17)]
        public string Phone1 { get; set; }
        [LineNumber(LineNum = 18)]
        public string Fax1 { get; set; }
        [LineNumber(LineNum = 19)]
        public string ZipCode2 { get; set; }
        [LineNumber(LineNum = 20)]
        public string FullAddress2 { get; set; }
        [LineNumber(LineNum = 21)]
        public string Prefecture2 { get; set; }
        [LineNumber(LineNum = 22)]
        public string City2 { get; set; }
        [LineNumber(LineNum = 23)]
        public string Address2 { get; set; }
        [LineNumber(LineNum = 24)]
        public string Building2 { get; set; }
        [LineNumber(LineNum = 25)]
        public string Phone2 { get; set; }
        [LineNumber(LineNum = 26)]
        public string Fax2 { get; set; }
        [LineNumber(LineNum = 27)]
        public string Email { get; set; }
        [LineNumber(LineNum = 28)]
        public string WebSite { get; set; }
        [LineNumber(LineNum = 29)]
        public string MobilePhone { get; set; }
        [LineNumber(LineNum = 30)]
        public string SkypeID1 { get; set; }
        [LineNumber(LineNum = 31)]
        public string SkypeID2 { get; set; }
        [LineNumber(LineNum = 32)]
        public string ZipCode3 { get; set; }
        [LineNumber(LineNum = 33)]
        public string FullAddress3 { get; set; }
        [LineNumber(LineNum = 34)]
        public string Prefecture3 { get; set; }
        [LineNumber(LineNum = 35)]
        public string City3 { get; set; }
        [LineNumber(LineNum = 36)]
        public string Address3 { get; set; }
        [LineNumber(LineNum = 37)]
        public string Building3 { get; set; }
        [LineNumber(LineNum = 38)]
        public string Phone3 { get; set; }
        [LineNumber(LineNum = 39)]
        public string Fax3 { get; set; }
        [LineNumber(LineNum = 40)]
        public string SkypeID3 { get; set; }
        [LineNumber(LineNum = 41)]
        public string Country1 { get; set; }
        [LineNumber(LineNum = 42)]
        public string Country2 { get; set; }
        [LineNumber(LineNum = 43)]
        public string Country3 { get; set; }
        /// <summary>
        /// 補正済み画像ファイルパス
        /// </summary>
        public string CorrectedImagePath { get; set; }
        #endregion
    }
}
