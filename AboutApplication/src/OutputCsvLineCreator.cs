/*
 * Builds the header line and the data lines of a comma-separated output file of business card OCR
 * results. CreateHeader emits 41 column names, or 70 when EnabledSecondLangugae is set.
 * CreateDataRow fills exactly the same positions from a ScanDataOcrResult, so the two stay
 * aligned. Data cells are quoted and header cells are not. The configuration properties must be
 * set before CreateDataRow. The row buffer is a field reused on every call, so one instance builds
 * one row at a time.
 */
using System.Linq;
using System.Collections.Generic;
using AboutMediaDrive;
using AboutUtil;

namespace AboutApplication
{
	/// <summary>
	/// 出力CSV行生成クラス
	/// </summary>
	public class OutputCsvLineCreator
	{
		public string ZeroColumnItems { get; set; }

		public string RequestVersion { get; set; }

		public string RequestType { get; set; }
		/// <summary>
		/// Builds the first cell, which holds tab-separated values inside a single CSV cell. For
		/// example, with RequestVersion empty and a row ID of "A1", it gives "A1\t\t\t". With
		/// RequestType "smart_phone_daily_report" and ZeroColumnItems "K", row
		/// {"A1",_,_,"d","s","j"} gives "K\tA1\td\ts\tj". That case needs at least six input
		/// fields.
		/// </summary>
		private string CreateZeroColumn(string[] inputCsvRow)
		{
            string zeroColumn = string.Empty;

            //スマートフォン版以外は、名刺のＩＤのみ
            if (string.IsNullOrEmpty(RequestVersion))
            {
                zeroColumn =  inputCsvRow[0] + "\t\t\t";
            }
            else
            {
                string cardExchangeDate = string.Empty;
                string deviceSerialNumber = string.Empty;
                string judgeType = string.Empty;

                // Any other request type leaves the last three slots empty but keeps their tabs.
                if (RequestType == "smart_phone_daily_report")
                {
                    cardExchangeDate = inputCsvRow[3];
                    deviceSerialNumber = inputCsvRow[4];
                    judgeType = inputCsvRow[5];
                }

                //ApiKey、CardId、CardExchangeDate、DeviceSerialNumber、JudgeType
                zeroColumn = ZeroColumnItems + string.Format("\t{0}\t{1}\t{2}\t{3}", inputCsvRow[0], cardExchangeDate, deviceSerialNumber, judgeType);
            }

            return zeroColumn;
		}
		/// <summary>
		/// ヘッダ行の作成
		/// </summary>
		public string CreateHeader()
		{
			string line = ",姓,名,姓ﾌﾘｶﾞﾅ,名ﾌﾘｶﾞﾅ,会社名,会社名ﾌﾘｶﾞﾅ,部署,部署2,役職," +
				"〒,住所(都道府県),住所(市町村),住所(番地),電話,電話2,FAX,携帯電話,電子ﾒｰﾙ,ﾎｰﾑﾍﾟｰｼﾞ," +
				"〒2,住所2(都道府県),住所2(市町村),住所2(番地),電話3,携帯電話2,FAX2,FAX3,電子ﾒｰﾙ2,ﾎｰﾑﾍﾟｰｼﾞ2," +
                "登録日付,更新日付,表面ｲﾒｰｼﾞﾊﾟｽ,裏面ｲﾒｰｼﾞﾊﾟｽ,名刺付加情報,契約ID,サービス名,読み取りエラー,仮登録ID,手書きメモ,手書きの名刺交換日を優先";


			if (this.EnabledSecondLangugae == true)
			{
				line += ",姓_第二言語,名_第二言語,姓ﾌﾘｶﾞﾅ_第二言語,名ﾌﾘｶﾞﾅ_第二言語,会社名_第二言語,会社名ﾌﾘｶﾞﾅ_第二言語,部署_第二言語,部署2_第二言語,役職_第二言語," +
				"〒_第二言語,住所(都道府県)_第二言語,住所(市町村)_第二言語,住所(番地)_第二言語,電話_第二言語,電話2_第二言語,FAX_第二言語,携帯電話_第二言語,電子ﾒｰﾙ_第二言語,ﾎｰﾑﾍﾟｰｼﾞ_第二言語," +
				"〒2_第二言語,住所2(都道府県)_第二言語,住所2(市町村)_第二言語,住所2(番地)_第二言語,電話3_第二言語,携帯電話2_第二言語,FAX2_第二言語,FAX3_第二言語,電子ﾒｰﾙ2_第二言語,ﾎｰﾑﾍﾟｰｼﾞ2_第二言語";
			}
			return line;
		}

		/// <summary>
		/// 第二言語が使用されているかどうかを取得、または設定
		/// </summary>
		public bool EnabledSecondLangugae { get; set; }
		private readonly List<string> cols = new List<string>();
		/// <summary>
		/// 出力されるカラムのデータをカンマで区切ったものを取得
		/// </summary>
		/// <param name="ocrResultValue">OCRの解析結果</param>
		/// <param name="verifyError">ベリファイエラーが発生したかどうか</param>
		/// <returns></returns>
		public string CreateDataRow(ScanDataOcrResult ocrResultValue, bool verifyError)
		{
			// Clears the shared buffer so values from the previous row are not carried over.
			cols.Clear();
			// Both image paths are computed from ColumnNumbers, so that property has to be
			// assigned first.
			string upperside = ocrResultValue.FinalyUppersideRelativePath(this.ColumnNumbers, verifyError);
			string underside = ocrResultValue.UundersideRelativePath(this.ColumnNumbers);

            OcrResultValue result = ocrResultValue.OcrResultValue;

			cols.Add(CreateZeroColumn(ocrResultValue.Input));
			cols.Add(result.FamilyName);
			cols.Add(result.FirstName);
			cols.Add(result.FamilyNameKana);
			cols.Add(result.FirstNameKana);
			cols.Add(result.Company);
			cols.Add(result.CompanyKana);
			cols.Add(result.Organization);
			// Each empty string fills a header column with no source value, here 部署2, keeping
			// positions aligned with CreateHeader.
			cols.Add(string.Empty);
			cols.Add(result.Post);
			cols.Add(result.ZipCode1);
			cols.Add(result.Prefecture1);
			cols.Add(string.Format("{0}{1}", result.City1, result.Address1));
			cols.Add(result.Building1);
			cols.Add(result.Phone1);
			cols.Add(result.Phone2);
			cols.Add(result.Fax1);
			cols.Add(result.MobilePhone);
			cols.Add(result.Email);
			cols.Add(result.WebSite);
			cols.Add(result.ZipCode2);
			cols.Add(result.Prefecture2);
			cols.Add(string.Format("{0}{1}", result.City2, result.Address2));
			cols.Add(result.Building2);
			cols.Add(result.Phone3);
			cols.Add(string.Empty);
			cols.Add(result.Fax2);
			cols.Add(result.Fax3);
			cols.Add(string.Empty);
			cols.Add(string.Empty);
			// These two blanks fill 登録日付 and 更新日付, so the image paths land under the image-path
			// headers.
			cols.Add(string.Empty);
			cols.Add(string.Empty);
			cols.Add(upperside);
			cols.Add(underside);
			cols.Add("additionaldata.xml");
			cols.Add(ContractId);
			cols.Add(ServiceName);
			cols.Add(ocrResultValue.ReadErrorComment);
			cols.Add(string.Empty);
			cols.Add(string.Empty);
			// bool.ToString yields "True" or "False"; lowering gives "true" or "false".
			cols.Add(HandwrittenToExchangeDate.ToString().ToLower());

			// 第二言語
			if (this.EnabledSecondLangugae)
			{
				// 29 blanks, one per second-language header column, keeping the row width equal to
				// the header's.
				cols.AddRange(Enumerable.Range(0, 29).Select(i => string.Empty));
			}

			return string.Join(",", cols.Select(t => SetDoubleQuotation(t)).ToArray());
		}
		/// <summary>
		/// 文字列をダブルクォテーションで囲む
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string SetDoubleQuotation(string value)
		{
			// Null becomes an unquoted empty cell, while an empty string becomes "", so the two
			// stay distinguishable in the output.
			if (value == null)
			{
				return string.Empty;
			}
			// Doubles embedded quotes, e.g. He said "hi" becomes "He said ""hi""".
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}
		/// <summary>
		/// 手書きメモの出力、手書きの名刺交換日を優先するかどうかを取得、または設定
		/// </summary>
		public bool HandwrittenToExchangeDate { get; set; }
		/// <summary>
		/// 契約IDを取得、または設定
		/// </summary>
		public string ContractId { get; set; }
		/// <summary>
		/// サービス名を取得、または設定
		/// </summary>
		public string ServiceName { get; set; }

		public ColumnNumbers ColumnNumbers { get; set; }
	}
}
