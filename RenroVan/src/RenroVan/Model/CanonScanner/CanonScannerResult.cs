using HotProfile.MeishiCenter.Request;
using System.IO;

namespace RenroVan.Model.CanonScanner
{
    /// <summary>本体リザルト値列挙型</summary>
    public enum CanonScannerResult
    {
        /// <summary>本体リザルト値：正常処理完了</summary>
        Success = 0,
        /// <summary>本体リザルト値：初期化未実施</summary>
        NotInitialize = -4001,
        /// <summary>本体リザルト値：モニタにTWAIN32_DLL未登録</summary>
        BadScanner = -4002,
        /// <summary>本体リザルト値：スキャナ状態不正（アイコンが横向き表示）</summary>
        NotReady = -4003,
        /// <summary>本体リザルト値：スキャニング中</summary>
        Scanning = -4004,
        /// <summary>本体リザルト値：Imageファイル未生成</summary>
        Create = -4005,
        /// <summary>本体リザルト値：パラメータ不正</summary>
        BadParameter = -4014,
        /// <summary>本体リザルト値：デフォルト値なし</summary>
        MakeProfile = -4015,
        /// <summary>本体リザルト値：ファイル名長すぎ</summary>
        FileNameTooLong = -4018,
        /// <summary>本体リザルト値：環境設定エラー</summary>
        Profile = -4019,
        /// <summary>本体リザルト値：引数未定義</summary>
        Parameter = -4020,
        /// <summary>本体リザルト値：ピッチ不正</summary>
        WildPitch = -4021,
        /// <summary>本体リザルト値：Folder制限オーバー</summary>
        FolderSizeOver = -4022,
        /// <summary>本体リザルト値：ファイル上書き禁止</summary>
        OverWrite = -4023,
        /// <summary>本体リザルト値：スキャナが見つからない</summary>
        ScannerNotFound = -4024,
        /// <summary>本体リザルト値：デバイス取得失敗</summary>
        GetDriverName = -4025,
        /// <summary>本体リザルト値：ファイルパスが見つからない</summary>
        PathNotFound = -4026,
        /// <summary>本体リザルト値：使用不可</summary>
        InvalidFunction = -4027,
        /// <summary>本体リザルト値：ファイル作成不可</summary>
        CreateFile = -4028,
        /// <summary>本体リザルト値：ファイル書き込み不可</summary>
        WriteFile = -4029,
        /// <summary>本体リザルト値：指定ファイルが無い</summary>
        FileNotFound = -4030,
        /// <summary>本体リザルト値：プロファイル本数オーバー</summary>
        SchemaCountOver = -4031,
        /// <summary>本体リザルト値：OCR文法あるいは単語FileがFalse</summary>
        OcrExecute = -4032,
        /// <summary>本体リザルト値：makeFolder失敗</summary>
        MakeDir = -4033,
        /// <summary>本体リザルト値：OCR認識timeoutしたTEXTデータ取得不良</summary>
        TimeOut = -4034,
        /// <summary>本体リザルト値：未対応deviceを接続</summary>
        NotSupported = -4035,
        /// <summary>本体リザルト値：TWAIN.DSM.DLL取得失敗</summary>
        TwainDSM = -4036,
        /// <summary>本体リザルト値：TWAIN.DS.DLL取得失敗</summary>
        TwainNODS = -4037,
        /// <summary>本体リザルト値：スキャナがフリーのコネクションでない</summary>
        MaxConnections = -4038,
        /// <summary>本体リザルト値：TWAINデフォルト登録エラー</summary>
        RegAccess = -4039,
        /// <summary>本体リザルト値：TWAINデフォルト登録エラー</summary>
        NotEmpty = -4040,
        /// <summary>本体リザルト値：TWAINのアクセスが拒否</summary>
        Denied = -4041,
        /// <summary>本体リザルト値：スキャナが未選択</summary>
        NotSelectdScanner = -4042,
        /// <summary>本体リザルト値：過去画像が未読込で編集を行った</summary>
        NoDrawImage = -4043,
        /// <summary>本体リザルト値：web機能の認証にしっぱいした</summary>
        NoPage = -4401,
        /// <summary>本体リザルト値：スキャナジャム発生</summary>
        Jam = -4426,
        /// <summary>本体リザルト値：スキャナカバーオープン中</summary>
        CoverOpen = -4429,
        /// <summary>本体リザルト値：TWAINが接続してくれない</summary>
        Scanner = -4431,
        /// <summary>本体リザルト値：ソフト（PLUSTEK製品）内の問題</summary>
        Software = -4433,
        /// <summary>本体リザルト値：ScanLibのeximageinfo画像設定失敗。メモリが足りない？</summary>
        NotEnoughMemory = -4500,
        /// <summary>本体リザルト値：イメージ操作でアクセス禁止権がかっている問題</summary>
        FileAccess = -4505,
        /// <summary>本体リザルト値：原因不明 その他</summary>
        UnKnown = -4523,
        /// <summary>本体リザルト値：ユーザーキャンセル操作</summary>
        Cancel = -4526, 
        /// <summary>本体リザルト値：他プロセスで使用中</summary>
        CantLoad = -4538,
        /// <summary>本体リザルト値：ドライバアクセス制限中</summary>
        DriverBusy = -4539,
        /// <summary>本体リザルト値：通信エラーでありネットワークケーブルが抜けている</summary>
        NoConnection = -4585,
        /// <summary>本体リザルト値：サイズの異なる用紙が原稿に混入した</summary>
        MultiFeed = -4619,
        /// <summary>本体リザルト値：ホチキス針が原稿に含まれる。ADFを使う場合（テーブル上の原稿をスキャンする場合は問題ない）</summary>
        DetectStaple = -4707,
        /// <summary>本体リザルト値：傾きが原稿読み込みの検出角度を超えた</summary>
        Skew = -4710,
    }
}
