using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
namespace AboutMediaDrive
{
    /// <summary>
    ///【名刺認識DLL^オブジェクト】 名刺認識DLLクラス
    /// </summary>
    public class MdCardOcr7
    {
        #region 列挙体
        /// <summary>
        /// 優先認識言語識別値
        /// </summary>
        public const int CR_JAPANESE = 1; //!< 優先言語：日本語
        /// <summary>
        /// 優先認識言語識別値
        /// </summary>
        public const int CR_ENGLISH = 2;  //!< 優先言語：英語
        /// <summary>
        /// 優先認識言語識別値
        /// </summary>
        public const int CR_CHINESE = 3;  //!< 優先言語：中国語簡体
        /// <summary>
        /// 優先認識言語識別値
        /// </summary>
        public const int CR_KOREAN = 4;  //!< 優先言語：韓国語

        #endregion

        #region 戻り値/エラーコード
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_SUCCESS = 0; //!< 処理成功
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_INITIALIZE = -1001;	//!< ライブラリの初期化失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_NOTINITIALIZED = -1002;	//!< ライブラリの初期化(InitOcr)がされていない
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_LOADIMAGE = -1101;	//!< 画像読み込み失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_AUTOROTATION = -1102;	//!< 用紙方向の自動補正失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_LAYOUT = -1103;	//!< レイアウト処理失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_RECOGNIZE = -1104;	//!< 認識処理失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_AIPROCESS = -1105;	//!< 認識結果自動振り分け処理失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_OUTPUTRESULT = -1106;	//!< 認識結果出力失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_OUTPUTCORRECTEDPICT = -1107;	//!< 用紙方向補正/角度補正後の画像データ出力失敗
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_SIZEOVER = -1108;	//!< 機械学習に不適切な入力サイズ
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_USERCANCEL = -1201;	//!< キャンセルによる中断
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_NOTRECOGNIZED = -1301;	//!< 範囲外のアクセス
        /// <summary>
        /// 戻り値/エラーコード
        /// </summary>
        public const int MOCRERR_NOTLICENSED = -1901;	//!< 未認証
        #endregion

        /// <summary>
        /// 名刺認識DLLコンストラクタ
        /// </summary>
        public MdCardOcr7()
        {
            // Every argument is null, so the library uses its own dictionary locations. Any result
            // other than MOCRERR_SUCCESS stops construction, so an instance only exists after a
            // successful initialisation.
            int result = NativeMethods.InitOcr(null, null, null, null);
            if (result != MOCRERR_SUCCESS)
            {
                string message = string.Format("名刺認識ライブラリの初期化に失敗しました。");
                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Error, message, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                // The caller gets a MediaDriveException, and the native error code appears nowhere
                // in the message.
                throw new MediaDriveException(message);
            }

            // These defaults are applied only after initialisation has succeeded.
            // SetAutoRotation(true) can be changed later per request through
            // SetMediadriveOcrCorrectOptions.
            NativeMethods.SetAddressRevision(false);
            NativeMethods.SetAutoRotation(true);
        }

        #region 設定関連

        /// <summary>
        /// 『請求用：イメージ強調処理』
        /// カメラ入力起動時にイメージ強調処理を指定
        /// </summary>
        /// <param name="bValue">TRUE:イメージ強調		FALSE:イメージ原画像</param>
        public virtual void SetCameraImageEnhancement(bool bValue)
        {
            // Takes effect on the next RcgCard call. MdCardReader switches it on only for requests
            // coming from a smartphone.
            NativeMethods.SetCameraImageEnhancement(bValue);
        }

        /// <summary>
        /// 『請求用：イメージ側に画像処理』
        /// カメラ入力起動時にイメージ処理を管理
        /// </summary>
        /// <param name="bValue">TRUE:イメージにて処理		FALSE:コードにて処理(録機専用)</param>
        public virtual void SetReadFileFromCamera(bool bValue)
        {
            // Like the enhancement flag, this is a library-wide setting that stays in force until
            // it is changed again.
            NativeMethods.SetReadFileFromCamera(bValue);
        }

        /// <summary>
        /// 画像内の名刺を分割して認識するかどうか指定
        /// </summary>
        /// <param name="bValue">TRUE:分割する	FALSE:分割しない</param>
        public virtual void SetDividePict(bool bValue)
        {
            // Controls whether a single image can produce several card results. GetCardResultCount
            // reports how many there were after RcgCard.
            NativeMethods.SetDividePict(bValue);
        }

        /// <summary>
        /// 名刺認識ライブラリの初期化処理を行います。
        /// 名刺認識ライブラリを使用する前に必ず呼び出す必要があります。
        /// </summary>
        /// <param name="lpRcgDicPath">操作文字列認識用のパス</param>
        /// <param name="lpAiDicPath">認識結果振り分け用のパス</param>
        /// <param name="lpUserDicPathName">ユーザー辞書のパス</param>
        /// <param name="lpUserRubyDicPathName">振り仮名辞書のパス</param>
        /// <returns></returns>
        public virtual int InitOcr(string lpRcgDicPath, string lpAiDicPath, string lpUserDicPathName, string lpUserRubyDicPathName)
        {
            // Returns the raw error code and throws nothing. The constructor has already made this
            // call once with null paths.
            return NativeMethods.InitOcr(lpRcgDicPath, lpAiDicPath, lpUserDicPathName, lpUserRubyDicPathName);
        }

        /// <summary>
        /// 名刺補正画像保存パスの取得を行います。
        /// </summary>
        /// <param name="nCardNum">処理済みの名刺番号を指定する</param>
        /// <returns></returns>
        public virtual string GetCardCorrectedPictPathName(int nCardNum)
        {
            // The capacity of 260 (MAX_PATH) is the minimum the library asks for. The same number
            // is passed as the buffer length, so the two must be changed together.
            StringBuilder wlpOutputPath = new StringBuilder(260);
            // Valid only after a successful RcgCard. nCardNum runs from 0 to GetCardResultCount()
            // - 1.
            NativeMethods.GetCardCorrectedPictPathName(nCardNum, 260, wlpOutputPath);
            return wlpOutputPath.ToString();
        }

        /// <summary>
        /// 名刺認識ライブラリ終了処理を行います。
        /// </summary>
        public virtual void ExitOcr()
        {
            // Shuts down the native library for the whole process. MdCardReader calls it from
            // Dispose, and after that no other call should be made.
            NativeMethods.ExitOcr();
        }

        /// <summary>
        /// 名刺文字認識結果を取得を行います。
        /// </summary>
        /// <param name="nCardNum">処理済みの名刺番号を指定する</param>
        /// <returns></returns>
        public virtual string GetCardResultFilePathName2(int nCardNum)
        {
            // The buffer size must match the length argument on the next line, for the same reason
            // as GetCardCorrectedPictPathName.
            StringBuilder wlpOutputPath = new StringBuilder(260);
            // Gives the path of the result text file for card nCardNum. OcrResultReader.Read
            // parses that file line by line.
            NativeMethods.GetCardResultFilePathName2(nCardNum, 260, wlpOutputPath);
            return wlpOutputPath.ToString();
        }

        /// <summary>
        /// 『詳細設定』
        /// 微少傾きの自動補正を行うかどうか指定
        /// </summary>
        /// <param name="bValue">TRUE:補正する	FALSE:補正しない</param>
        public virtual void SetAutoSlopeCorrection(bool bValue)
        {
            // Slight-skew correction is switched together with auto-rotation by
            // SetMediadriveOcrCorrectOptions.
            NativeMethods.SetAutoSlopeCorrection(bValue);
        }

        /// <summary>
        /// 『詳細設定』
        /// 認識後ファイルの出力先を指定
        /// </summary>
        /// <param name="lpOutputPath">出力先ディレクトリ</param>
        /// <returns></returns>
        public virtual bool SetOutputPath(string lpOutputPath)
        {
            // A null output file name in RcgCard makes the result land in this directory.
            // MdCardReader also writes its incoming images here.
            return NativeMethods.SetOutputPath(lpOutputPath);
        }

        /// <summary>
        /// 処理を行った名刺枚数の取得を行います。
        /// 戻り値は処理を行った名刺枚数を返します。
        /// </summary>
        /// <returns></returns>
        public virtual short GetCardResultCount()
        {
            // The count applies to the most recent RcgCard. With division turned on, one image can
            // yield several cards.
            return NativeMethods.GetCardResultCount();
        }

        /// <summary>
        /// 
        /// 名刺認識ライブラリで認識を行います。
        /// 戻り値は処理成功(MOCRERR_SUCCESS)かキャンセル(MOCRERR_USERCANCEL)か失敗の場合のエラーコード。
        /// 
        /// </summary>
        /// <param name="lpSrcFilePathName">対象画像パス</param>
        /// <param name="lpOutputFileName">任意テキスト出力ファイルパス	nullの場合はSetOutputPathで指定した場所に[画像ファイル名].txtで保存</param>
        /// <param name="nRcgMode">認識言語</param>
        /// <returns></returns>
        public virtual int RcgCard(string lpSrcFilePathName, string lpOutputFileName, int nRcgMode)
        {
            // nRcgMode takes one of the CR_* language values. Any non-zero return is an error code
            // from the MOCRERR_* list.
            return NativeMethods.RcgCard(lpSrcFilePathName, lpOutputFileName, nRcgMode);
        }

        /// <summary>
        /// 『詳細設定』
        /// 用紙方向の自動補正を行うかどうか指定
        /// </summary>
        /// <param name="bValue">TRUE:補正する	FALSE:補正しない</param>
        public virtual void SetAutoRotation(bool bValue)
        {
            // This is also the setting the constructor turns on by default.
            NativeMethods.SetAutoRotation(bValue);
        }

        #endregion

        #region ネイティブメソッド

        /// <summary>
        /// ネイティブメソッド
        /// </summary>
        private static class NativeMethods
        {

            /// <summary>
            /// 名刺認識ライブラリの初期化処理を行います。
            /// 名刺認識ライブラリを使用する前に必ず呼び出す必要があります。
            /// </summary>
            /// <param name="lpRcgDicPath">操作文字列認識用のパス</param>
            /// <param name="lpAiDicPath">認識結果振り分け用のパス</param>
            /// <param name="lpUserDicPathName">ユーザー辞書のパス</param>
            /// <param name="lpUserRubyDicPathName">振り仮名辞書のパス</param>
            /// <returns></returns>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern int InitOcr(string lpRcgDicPath, string lpAiDicPath, string lpUserDicPathName, string lpUserRubyDicPathName);

            /// <summary>
            /// 名刺認識ライブラリで認識を行います。
            /// 戻り値は処理成功(MOCRERR_SUCCESS)かキャンセル(MOCRERR_USERCANCEL)か失敗の場合のエラーコード。
            /// </summary>
            /// <param name="lpSrcFilePathName">対象画像パス</param>
            /// <param name="lpOutputFileName">任意テキスト出力ファイルパス	nullの場合はSetOutputPathで指定した場所に[画像ファイル名].txtで保存</param>
            /// <param name="nRcgMode">認識言語</param>
            /// <returns></returns>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern int RcgCard(string lpSrcFilePathName, string lpOutputFileName, int nRcgMode);

            /// <summary>
            /// 名刺認識ライブラリ終了処理を行います。
            /// </summary>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void ExitOcr();

            /// <summary>
            /// 『詳細設定』
            /// デバッグ画像の保存DPIを指定する
            /// デフォルトは 600 DPI
            /// </summary>
            /// <param name="nDpi">dpi</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetDrawDpi(int nDpi);

            /// <summary>
            /// 『詳細設定』
            /// 用紙方向の自動補正を行うかどうか指定
            /// </summary>
            /// <param name="bValue">TRUE:補正する	FALSE:補正しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetAutoRotation(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 微少傾きの自動補正を行うかどうか指定
            /// </summary>
            /// <param name="bValue">TRUE:補正する	FALSE:補正しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetAutoSlopeCorrection(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 振り仮名候補を設定する（フリ0もなにもしない）
            /// </summary>
            /// <param name="nMode">フリ0:しない フリ1:ひらがな フリ2:カタカナ</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetPronunciationCharMode(int nMode);

            /// <summary>
            /// 『詳細設定』
            /// 画像の向きが逆さである名刺の縦書き情報を補正する
            /// </summary>
            /// <param name="bValue">TRUE:補正を行う		FALSE:補正を行わない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetAutoReverseB(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 会社名又は個人名の区切りスペースの挿入を行うかどうか指定
            /// </summary>
            /// <param name="bValue">TRUE:会社名又は個人名の区切りスペースの挿入を行う		FALSE:会社名又は個人名の区切りスペースの挿入を行わない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetNameSpaceInsert(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 会社名又は個人名の区切りスペース挿入方法設定
            /// </summary>
            /// <param name="nMode">б0:名刺読み活用方法（標準）			б1:名刺読み活用方法2（半自動調整）/// 姓名分離／社名分離優先</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetNameSpaceMode(int nMode);

            /// <summary>
            /// 『詳細設定』
            /// 認識させた住所の文字列をもとに郵便番号を補完する（SmartPhoneは郵便番号ｘ桁優先なし）
            /// </summary>
            /// <param name="bValue">TRUE:自動補完する	FALSE:自動補完しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetAutoZipCorrection(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 住所認識前に電話番号を判別してデータが出力されているかどうか指定
            /// </summary>
            /// <param name="bValue">TRUE:認識する	FALSE:認識しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetAutoByTel(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 住所欄と電話番号欄を文字数などから切り分ける処理を行うかどうか決める。
            /// </summary>
            /// <param name="bValue">TRUE:判断する	FALSE:判別しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetAddressNumberExchange(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 結果出力を半角のみに制限するかどうか指定
            /// </summary>
            /// <param name="bValue">TRUE:半角のみに制限する	FALSE:全角も出力する</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetResultHalfWidthOnly(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 認識後にファイルの補正処理を行うかどうか指定
            /// </summary>
            /// <param name="bValue">TRUE:補正する	FALSE:補正しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetAddressRevision(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// 補正後のイメージを出力するかどうかを指定
            /// </summary>
            /// <param name="bValue">TRUE:出力する	FALSE:出力しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetCorrectedPictOutput(bool bValue);

            /// <summary>
            /// 『詳細設定』
            /// プログレスダイアログ表示有無を変更する
            /// </summary>
            /// <param name="bShowProgress">表示するしないを指定する</param>
            /// <param name="hWndParent">ダイアログの親ウィンドウを指定する</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void ShowProgressDlg(bool bShowProgress, IntPtr hWndParent);

            /// <summary>
            /// 『詳細設定』
            /// 認識後ファイルの出力形式を指定を指定
            /// </summary>
            /// <param name="nMode">出力形式 0:タブ区切り 1:スペース区切り 2:trim化モード 3:CSV形式 4:取り込みネームカード(基本No～Country3)</param>
            /// <returns></returns>
            [DllImport("MdCardOcr7.dll")]
            public static extern	int SetOutputTextFormat(int nMode);

            /// <summary>
            /// 『詳細設定』
            /// 認識後ファイルの出力先を指定
            /// </summary>
            /// <param name="lpOutputPath">出力先ディレクトリ</param>
            /// <returns></returns>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern bool SetOutputPath(string lpOutputPath);

            /// <summary>
            /// 『詳細設定』
            /// 認識後ファイルの出力先を取得
            /// </summary>
            /// <param name="nBufferLength">nBufferLenghと同じ値を指定する</param>
            /// <param name="lpOutputPath">出力先ディレクトリを入れる領域へのポインタ</param>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern	void GetOutputPath(uint nBufferLength, StringBuilder lpOutputPath);

            /// <summary>
            /// 補正後画像保存パスの取得を行います。
            /// ※RcgCardの後に行う事
            /// </summary>
            /// <param name="nBufferLength">生成側ディレクトリパスバッファをMAX_PATH(260)以上で指定する</param>
            /// <param name="lpPathName">生成側ディレクトリパスバッファを受け取る配列へのポインタ</param>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern	void GetCorrectedPictPathName(uint nBufferLength, StringBuilder lpPathName);

            /// <summary>
            /// 名刺文字認識結果を取得を行います。
            /// </summary>
            /// <param name="nBufferLength">読み込み側ファイルパスバッファをMAX_PATH(260)以上で指定する</param>
            /// <param name="lpPathName">読み込み側ファイルパスバッファを受け取る配列へのポインタ</param>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern	void GetResultFilePathName1(uint nBufferLength, StringBuilder lpPathName);

            /// <summary>
            /// 名刺文字認識結果を取得を行います。
            /// </summary>
            /// <param name="nBufferLength">生成側名刺認識結果ファイルパスバッファをMAX_PATH(260)以上で指定する</param>
            /// <param name="lpPathName">生成側名刺認識結果ファイルパスバッファを受け取る配列へのポインタ</param>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern	void GetResultFilePathName2(uint nBufferLength, StringBuilder lpPathName);

            /// <summary>
            /// Splits a name into family and given parts. size gives the capacity of each
            /// StringBuilder.
            /// </summary>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern bool SetNameSeparateFirstLastProc(string name, StringBuilder last, StringBuilder first, int size);

            /// <summary>
            /// 氏名のフリガナを取得する
            /// </summary>
            /// <param name="name">氏名</param>
            /// <param name="ruby">フリガナ格納用文字列</param>
            /// <param name="size">フリガナ格納用文字列配列のサイズ</param>
            /// <returns></returns>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern bool GetRubyNameProc(string name, StringBuilder ruby, int size);

            /// <summary>
            /// Each Ruby call fills ruby up to size characters and returns whether it succeeded.
            /// </summary>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern bool GetRubyFirstNameProc(string name, StringBuilder ruby, int size);
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern bool GetRubyLastNameProc(string name, StringBuilder ruby, int size);
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern bool GetRubyCompanyProc(string company, StringBuilder ruby, int size);

            /// <summary>
            /// 電話番号辞書が導入されているかどうか取得を行います。
            /// </summary>
            /// <returns></returns>
            [DllImport("MdCardOcr7.dll")]
            public static extern bool IsEnableTelDic();

            /// <summary>
            /// 『請求用：イメージ側に画像処理』
            /// カメラ入力起動時にイメージ処理を管理
            /// </summary>
            /// <param name="bValue">TRUE:イメージにて処理		FALSE:コードにて処理(録機専用)</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetReadFileFromCamera(bool bValue);

            /// <summary>
            /// 『請求用：イメージ側に画像処理』
            /// スキャナー入力起動時にイメージ処理を管理
            /// </summary>
            /// <param name="bValue">TRUE:イメージにて処理		FALSE:コードにて処理(録機専用)</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetReadFileFromScanner(bool bValue);

            /// <summary>
            /// 『請求用：イメージ強調処理』
            /// カメラ入力起動時にイメージ強調処理を指定
            /// </summary>
            /// <param name="bValue">TRUE:イメージ強調		FALSE:イメージ原画像</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetCameraImageEnhancement(bool bValue);

            /// <summary>
            /// 『請求用：イメージ強調処理』
            /// スキャナー入力起動時にイメージ強調処理を指定
            /// </summary>
            /// <param name="bValue">TRUE:イメージ強調	FALSE:イメージ原画像	</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetScannerImageEnhancement(bool bValue);

            /// <summary>
            /// 画像内の名刺を分割して認識するかどうか指定
            /// </summary>
            /// <param name="bValue">TRUE:分割する	FALSE:分割しない</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetDividePict(bool bValue);

            /// <summary>
            /// 処理を行った名刺枚数の取得を行います。
            /// 戻り値は処理を行った名刺枚数を返します。
            /// </summary>
            /// <returns></returns>
            [DllImport("MdCardOcr7.dll")]
            public static extern	short GetCardResultCount();

            /// <summary>
            /// 請求先：補正後画像保存パスの取得を行います。
            /// ※RcgCardの後に行う事
            /// </summary>
            /// <param name="nCardNum">処理済みの名刺番号を指定する</param>
            /// <param name="nBufferLength">生成側ディレクトリパスバッファをMAX_PATH(260)以上で指定する</param>
            /// <param name="lpPathName">生成側ディレクトリパスバッファを受け取る配列へのポインタ</param>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern	void GetCardCorrectedPictPathName(int nCardNum, uint nBufferLength, StringBuilder lpPathName);

            /// <summary>
            /// 請求先：名刺文字認識結果を取得を行います。　入力側ファイル
            /// </summary>
            /// <param name="nCardNum">処理済みの名刺番号を指定する</param>
            /// <param name="nBufferLength">読み込み側ファイルパスバッファをMAX_PATH(260)以上で指定する</param>
            /// <param name="lpPathName">読み込み側ファイルパスバッファを受け取る配列へのポインタ</param>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern	void GetCardResultFilePathName1(int nCardNum, uint nBufferLength, StringBuilder lpPathName);

            /// <summary>
            /// 請求先：名刺文字認識結果を取得を行います。 出力側ファイル
            /// </summary>
            /// <param name="nCardNum">処理済みの名刺番号を指定する</param>
            /// <param name="nBufferLength">生成側名刺認識結果ファイルパスバッファをMAX_PATH(260)以上で指定する</param>
            /// <param name="lpPathName">生成側名刺認識結果ファイルパスバッファを受け取る配列へのポインタ</param>
            [DllImport("MdCardOcr7.dll", CharSet = CharSet.Unicode)]
            public static extern	void GetCardResultFilePathName2(int nCardNum, uint nBufferLength, StringBuilder lpPathName);

            /// <summary>
            /// 認識モードを設定
            /// </summary>
            /// <param name="nMode">認識モード: 0:特殊処理 1:通常処理</param>
            [DllImport("MdCardOcr7.dll")]
            public static extern	void SetRcgCardMode(int nMode);
            /// <summary>
            /// 指定した名刺番号の名刺認識結果を取得する
            /// </summary>
            /// <param name="nCardNum">処理済みの名刺番号を指定する</param>
            /// <returns>
            /// 0 : 成功
            /// 0未満 : 失敗
            /// </returns>
            [DllImport("MdCardOcr7.dll")]
            public static extern int GetCardError(int nCardNum);

        }
        #endregion
    }

}
