using System;
using System.Collections.Generic;
using AboutVerifier;
using System.Xml.Serialization;
using AboutUtil;

namespace AboutApplication
{
    /// <summary>
    /// スキャンデータ取得の為の設定値を格納するクラス
    /// </summary>
    public class ScanDataDownloadSettings
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScanDataDownloadSettings()
        {
        }
        /// <summary>
        /// 契約ID
        /// </summary>
        public string ContractId;
        /// <summary>
        /// SugarCrmの設定値
        /// </summary>
        public List<SugarCrmServer> SugarCrmServers;
        /// <summary>
        /// HotProfile連携の設定値
        /// </summary>
        public List<HotProfileServer> HotProfileServers;
        /// <summary>
        /// Zipディレクトリの設定値
        /// </summary>
        public ZipDirectory ZipDirectory;
        /// <summary>
        /// MFPの設定値
        /// </summary>
        public string MachineId;
        /// <summary>
        /// 入力ファイルのエンコード
        /// </summary>
        public string ReadFileEncode;
        /// <summary>
        /// 出力ファイルのエンコード
        /// </summary>
        public string WriteFileEncode;
        /// <summary>
        /// Replacement strings applied per OCR version to the item named by Key.
        /// </summary>
        public List<VersionValue> VersionVariables;
        public TransportImageSetting TemporaryImageSetting;
        /// <summary>
        /// Number of attempts read from settings; zero is what an omitted value gives.
        /// </summary>
        public int RetryCount;
    }

    /// <summary>
    /// Zipディレクトリの設定値を格納するクラス
    /// </summary>
    public class ZipDirectory
    {
        /// <summary>
        /// Zip格納用のフォルダ
        /// </summary>
        public string Input;
        /// <summary>
        /// Zipを解凍するフォルダ
        /// </summary>
        public string Temp;
        /// <summary>
        /// 画像解析前までの成果物格納フォルダ
        /// </summary>
        public string Output;
        /// <summary>
        /// バックアップフォルダ
        /// </summary>
        public string Backup;
        /// <summary>
        /// Zipファイルに設定するパスワード
        /// </summary>
        public string EncryptPassword;
    }

    public class VersionValue
    {
        /// <summary>Ocrのバージョン</summary>
        public string Version { get; set; }
        /// <summary>対象項目</summary>
        public string Key { get; set; }
        /// <summary>置き換え文字列</summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// HotProfile連携先の設定値を格納するクラス
    /// </summary>
    public class HotProfileServer
    {
        /// <summary>接続先URL</summary>
        public string Url { get; set; }
        /// <summary>サービス</summary>
        public string Service { get; set; }
        /// <summary>顧客ID</summary>
        public string CompanyCode { get; set; }
        /// <summary>ユーザー</summary>
        public string User { get; set; }
        /// <summary>パスワード</summary>
        public string Password { get; set; }
    }
}
