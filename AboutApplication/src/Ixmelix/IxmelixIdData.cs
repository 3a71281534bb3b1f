/*
 * Keeps the pairing between front image IDs and Ixmelix IDs returned by an upload, both in memory
 * in IxmelixIdMappling and as a tab-separated list file at
 * <dir>\<ScannedProfileName>\<OutsoucingRecordId>\ixmelixid_list.txt. AppendIxmelixListFile sets
 * IxmelixIdListFilePath and writes the pairs. ReadIxmelixIdListFile rebuilds the mapping from
 * whatever path is set, so the path must be set first, by AppendIxmelixListFile or by the caller.
 * ScannedProfileData.Update looks keys up as zero-based data row numbers of ScannedProfile.csv and
 * matches the values against MeishiData.UnimediId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AboutUtil;
using Microsoft.VisualBasic.FileIO;

namespace AboutApplication.Ixmelix
{
    public class IxmelixIdData
    {
        #region 定数

        /// <summary>
        /// ユニメディアIDリスト作成ファイル名
        /// </summary>
        private const string FILE_NAME = "ixmelixid_list.txt";

        #endregion

        #region プロパティ

        /// <summary>
        /// 名刺ファイル名
        /// </summary>
        public string ScannedProfileName { get; set; }

        /// <summary>
        /// 外注依頼レコードID
        /// </summary>
        /// <remarks>SugarCRMの返却値がnullの場合は外注依頼の一覧再取得を行う際に使用</remarks>
        public string OutsoucingRecordId { get; set; }

        /// <summary>
        /// ユニメディアIDリスト作成ファイルのフルパス
        /// </summary>
        public string IxmelixIdListFilePath { get; set; }

        /// <summary>
        /// ユニメディアIDマッピング
        /// </summary>
        public Dictionary<string, string> IxmelixIdMappling { get; private set; }

        #endregion

        #region メソッド

        /// <summary>
        /// ユニメディアID対応づけファイルを読み込む
        /// </summary>
        public void ReadIxmelixIdListFile()
        {
            // Replaces any mapping built earlier. Each line must hold at least two tab-separated
            // fields. A first field that appears twice makes Dictionary.Add throw
            // ArgumentException.
            IxmelixIdMappling = new Dictionary<string, string>();
            using (var parser = new TextFieldParser(IxmelixIdListFilePath, Encoding.GetEncoding("UTF-8")))
            {
                parser.SetDelimiters("\t");
                while (parser.EndOfData == false)
                {
                    var lines = parser.ReadFields();
                    IxmelixIdMappling.Add(lines[0], lines[1]);
                }
            }
        }

        /// <summary>
        /// マージ対象のテキストファイルを開き書き込みを行う
        /// </summary>
        /// <param name="ixmelixIdListDir">ユニメディアIDリストの出力先ディレクトリ</param>
        /// <param name="images">アップロード結果の画像情報</param>
        public void AppendIxmelixListFile(string ixmelixIdListDir, List<UploadResponseImages> images)
        {
            try
            {
                // Both name parts must be non-null, since Path.Combine throws on null. For
                // example, dir D, profile P and record R give D\P\R\ixmelixid_list.txt.
                var dstDir = Path.Combine(ixmelixIdListDir, ScannedProfileName, OutsoucingRecordId);
                IxmelixIdListFilePath = Path.Combine(dstDir, FILE_NAME);

                // 既にユニメディアIDマッピングが存在していれば削除して、新しいファイルとして作成する
                if (IxmelixIdMappling == null)
                {
                    IxmelixIdMappling = new Dictionary<string, string>();
                    if (File.Exists(IxmelixIdListFilePath))
                    {
                        File.Delete(IxmelixIdListFilePath);
                    }
                }

                var text = "";
                foreach (var response in images)
                {
                    // The indexer overwrites an existing key in memory, while the same pair is
                    // still appended to the file as a new line.
                    IxmelixIdMappling[response.img.front_img_id] = response.img.img_uid;
                    text += string.Format("{0}\t{1}\r\n", response.img.front_img_id, response.img.img_uid);
                }

                if (!Directory.Exists(dstDir))
                {
                    Directory.CreateDirectory(dstDir);
                }

                // append: true, so lines written by earlier calls stay in the file.
                using (var streamWriter = new StreamWriter(IxmelixIdListFilePath, true, Encoding.GetEncoding("UTF-8")))
                {
                    streamWriter.Write(text);
                }
            }
            catch (Exception e)
            {
                var message = string.Format("ユニメディア画像IDリスト作成に失敗しました。処理をスキップします。 ScannedProfile：{0}", ScannedProfileName);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                // The thrown exception carries only the message; the original exception and its
                // stack go to the log only.
                throw new Exception(message);
            }

        }

        public ScannedProfileData CreateScannedProfileData(string tempRootPath)
        {
            return new ScannedProfileData(ScannedProfileName, tempRootPath)
                       {
                           OutsoucingRecordId = OutsoucingRecordId,
                       };
        }

        #endregion

    }
}
