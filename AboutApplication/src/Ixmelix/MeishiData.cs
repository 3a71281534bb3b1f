/*
 * Loads a tab-delimited UTF-8 file into a key/value dictionary, using each record's first field as
 * the key and its second as the value. UnimediId is the file name without directory or extension.
 * ReadMeishiDataFile must run before FieldValues is read, and each call replaces the dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using AboutUtil;
using Microsoft.VisualBasic.FileIO;

namespace AboutApplication.Ixmelix
{
	public class MeishiData
	{
		// 名刺データファイルパス
		public string MeishiDataFilePath { get; set; }

		/// <summary>
		/// 委託先に送信するメッセージID
		/// </summary>
		public string UnimediId { get { return Path.GetFileNameWithoutExtension(MeishiDataFilePath); } }

		/// <summary>
		/// ファイルから取得した設定情報の集合を取得します。
		/// </summary>
		public Dictionary<string, string> FieldValues { get; private set; }


		/// <summary>
		/// 名刺データファイルから委託先に送信する名刺情報データを抽出する
		/// </summary>
		public void ReadMeishiDataFile()
		{
			var encording_name = Encoding.GetEncoding("UTF-8");

			// A fresh dictionary per call, so entries from a previously read file never carry
			// over.
			FieldValues = new Dictionary<string, string>();

			using (var parser = new TextFieldParser(MeishiDataFilePath, encording_name))
			{
				parser.SetDelimiters("\t");

				while (parser.EndOfData == false)
				{
					var fields = parser.ReadFields();
					// Fields past the second are ignored; a repeated key makes Dictionary.Add
					// throw, and a record with only one field throws on fields[1].
					FieldValues.Add(fields[0], fields[1]);
				}
			}

		}




	}

}
