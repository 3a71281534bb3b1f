using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace AboutApplication.Ixmelix
{
    /// <summary>
    /// ユニメディアサービスAPIとHTTP通信を行うクラス
    /// </summary>
    public class IxmelixServiceSession
    {
        #region プロパティ

        /// <summary>
        /// 公開鍵
        /// </summary>
        public string PublicKey { get; private set; }

        /// <summary>
        /// ユニメディアサービスAPIのエンドポイント
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// エラー情報出力先ディレクトリパス
        /// </summary>
        public string ErrorDir { get; private set; }

        #endregion

        #region コンストラクタ

        public IxmelixServiceSession(string publicKey, string url, string errorDirRoot)
        {
            PublicKey = publicKey;
            Url = url;
            ErrorDir = Path.Combine(errorDirRoot, "error");
            if (!Directory.Exists(ErrorDir))
            {
                Directory.CreateDirectory(ErrorDir);
            }
        }

        #endregion

        #region private メソッド

        private string OutputErrorFile(UploadResponse response)
        {
            string path = null;
            var serializer = new DataContractJsonSerializer(typeof(UploadResponse));
            using (var outputStream = new MemoryStream())
            {
                serializer.WriteObject(outputStream, response);
                var responseData = Encoding.UTF8.GetString(outputStream.ToArray());
                path = Path.Combine(ErrorDir, string.Format("{0}.txt", DateTime.Now.ToString("yyyyMMdd_HHmmssfff")));
                using (var streamWriter = new StreamWriter(path, false, Encoding.GetEncoding("UTF-8")))
                {
                    streamWriter.Write(responseData);
                }
            }
            return path;
        }

        #endregion
    }
}
