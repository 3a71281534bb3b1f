namespace RenroVan.Model.CanonScanner
{
    /// <summary>
    /// Numeric tag and value codes passed to CPAPI.SetParamNumber; values are fixed by the driver,
    /// so renumbering any constant changes what the scanner receives.
    /// </summary>
    class PIXTAGS
    {
		/// <summary>
		/// Driver event codes, separate from the tag numbers in TAG.
		/// </summary>
		internal struct PIX	
		{
			internal const int DRV_SENDGAMMA				= 1543;	// スキャン終了時に呼ばれます（バッチスキャンの場合はすべての読み込みが終わった時のみ呼ばれます）。バッチスキャンの終了かどうかはdwBatchErrorの値を確認して判断できます。
		}

		/// <summary>
		/// Tag ids paired with their allowed values; a tag's value constants follow it directly and
		/// share its name prefix.
		/// </summary>
		internal struct TAG
		{
			/// <summary>
			/// Set to 5 by SetScanParam, one above the standard of 4.
			/// </summary>
			public const int FILTER_EDGE_EMPHASIS_INTENSITY = 5142;                   //グレースケールでのエッジ強調強さを(-8(最弱)～8(最強))で設定する。（標準値は4となります。）
			/// <summary>取り込み画質の設定を行います。</summary>
			public const int IMAGEQUALITY = 4737;
			/// <summary>超高画質 </summary>
			/// <remarks>
			///	自動で以下の条件をセットすることで、超高画質にします。
			///	(1) iIE法                               2回スキャン
			///	(2) 高速エンファシス法                  高画質
			///	(3) 200lpiスクエアドット＋エッジ検知法  超修復
			///	(4) 誤色修正機能                        強設定
			///	(5) 裏写り除去機能                      強設定
			/// </remarks>
			public const int IMAGEQUALITY_VERYHIGH = 2;
			/// <summary>カード補正機能を有効／無効に設定します。</summary>
			public const int FILTER_DESKEW = 4176;
			/// <summary>カード補正機能を有効にする </summary>
			public const int FILTER_DESKEW_NORMAL = 1;
			/// <summary>名刺の位置（横書き・縦書き）自動認識を有効にします</summary>
			public const int CCAP_CEI_RECOGNIZE_DIRECTION = 1840;
			///<summary>スキャナードライバで用紙サイズ検出機能を利用するかどうかのフラグ///</summary>
			public const int DETECTPAGESIZE = 1403;
			/// <summary>スキャナードライバで用紙サイズ検出機能を利用する</summary>
			public const int DETECTPAGESIZE_ON = 1;
			///<summary>解像度(DPI)</summary>
			public const int XRESOLUTION = 282;
			///<summary>解像度(DPI)</summary>
			public const int YRESOLUTION = 283;
			///<summary>画像の X位置</summary>
			public const int XPOSITION = 286;
			///<summary>画像の Y位置</summary>
			public const int YPOSITION = 287;
			///<summary>画像の長さ</summary>
			public const int IMAGELENGTH = 257;
			///<summary>画像の幅</summary>
			public const int IMAGEWIDTH = 256;
			///<summary>１ラインのバイト数</summary>
			public const int BYTESPERLINE = 1673;
			///<summary>写真と誤認識して縮小した時の同名タグの幅</summary>
			public const int ORIGINALIMAGEWIDTH = 1674;
			///<summary>解像度(DPI)の単位</summary>
			public const int RESUNIT = 296;
			///<summary>解像度の単位を「なし」に設定 </summary>
			public const int RESUNIT_NONE = 1;
			///<summary>解像度の単位を「インチ」に設定 </summary>
			public const int RESUNIT_INCH = 2;
			///<summary>解像度(DPI)の単位を「センチ」に設定 </summary>
			public const int RESUNIT_CENTIMETER = 3;
			///<summary>タイルの幅</summary>
			public const int TILEWIDTH = 322;
			///<summary>タイルの長さ</summary>
			public const int TILELENGTH = 323;
			///<summary>タイルのデータへのオフセット</summary>
			public const int TILEOFFSETS = 324;
			///<summary>タイルのバイト数</summary>
			public const int TILEBYTECOUNTS = 325;
			///<summary>デバイスオペレーションパネルのデータを取得するために使われるタグ</summary>
			public const int PARTIAL_LENGTH = 1808;
			///<summary>１ピクセルあたりのサンプル数</summary>
			public const int SAMPLESPERPIXEL = 277;
			///<summary>１サンプルあたりのビット数 </summary>
			public const int BITSPERSAMPLE = 258;
			///<summary>ディザ番号</summary>
			public const int DITHER = 1280;
			///<summary>コントラスト番号</summary>
			public const int CONTRAST = 1281;
			///<summary>コントラストの自動設定</summary>
			public const int CONTRAST_AUTO = 0;
			///<summary>自動で濃淡を調整</summary>
			public const int BRIGHTNESS = 1282;
			///<summary>明度の自動設定</summary>
			public const int BRIGHTNESS_AUTO = -3;
			///<summary>明度を下げる </summary>
			public const int BRIGHTNESS_DARKEN = -2;
			///<summary>明度のみを標準に設定</summary>
			public const int BRIGHTNESS_NORM = -1;
			///<summary>明度を上げる </summary>
			public const int BRIGHTNESS_LIGHTEN = 0;
			///<summary>鮮鋭度の調整</summary>
			public const int SHARPNESS = 1525;
			///<summary>オートリードの設定 </summary>
			public const int WINDOW_AUTOREAD = 1920;
			///<summary>オートリードしない</summary>
			public const int WINDOW_AUTOREAD_NO = 0;
			///<summary>オートリードする</summary>
			public const int WINDOW_AUTOREAD_YES = 1;
			///<summary>ガンマコードを指定するタグ</summary>
			public const int GAMMA = 1295;
			///<summary>白から黒に設定</summary>
			public const int GAMMA_NORMAL = 0;
			///<summary>自動に設定</summary>
			public const int GAMMA_AUTO = 0;
			///<summary>ダウンロードガンマ１を指定</summary>
			public const int GAMMA_DOWNLOAD1 = 1;
			///<summary>ダウンロードガンマ２を指定</summary>
			public const int GAMMA_DOWNLOAD2 = 2;
			///<summary>ダウンロードガンマ３を指定</summary>
			public const int GAMMA_DOWNLOAD3 = 3;
			///<summary>ダウンロードガンマ４を指定</summary>
			public const int GAMMA_DOWNLOAD4 = 4;
			///<summary>ダウンロードガンマ５を指定</summary>
			public const int GAMMA_DOWNLOAD5 = 5;
			///<summary>ダウンロードガンマ６を指定</summary>
			public const int GAMMA_DOWNLOAD6 = 6;
			///<summary>ダウンロードブラウン管を指定</summary>
			public const int GAMMA_CRT = 7;
			///<summary>ダウンロードブラウン管を指定</summary>
			public const int GAMMA_BOTTOMCLIP = -3;
			///<summary>グレーで１対１反転を指定</summary>
			public const int GAMMA_1TO1INVERT = -2;
			///<summary>Ｓカーブを指定する</summary>
			public const int GAMMA_SCURVE = -1;
			///<summary>シャープ (1/6.1) を指定する</summary>
			public const int GAMMA_SHARP_61 = 1;
			///<summary>シャープ (1/6.7) を指定する</summary>
			public const int GAMMA_SHARP_67 = 2;
			///<summary>シャープ (1/7.5) を指定する</summary>
			public const int GAMMA_SHARP_75 = 3;
			///<summary>シャープ (1/8.7) を指定する</summary>
			public const int GAMMA_SHARP_87 = 4;
			///<summary>リニアに設定</summary>
			public const int GAMMA_1TO1 = 5;
			///<summary>ブラー (1/2.20) を指定する</summary>
			public const int GAMMA_BLUR_1_20 = 6;
			///<summary>ブラー (1/1.76) を指定する</summary>
			public const int GAMMA_BLUR_1_45 = 7;
			///<summary>ブラー (1/1.45) を指定する</summary>
			public const int GAMMA_BLUR_1_78 = 8;
			///<summary>ブラー (1/1.20) を指定する</summary>
			public const int GAMMA_BLUR_2_20 = 9;
			///<summary>1番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_LENGTH1 = 1368;
			///<summary>REDデータを変更するタグ指定</summary>
			public const int GAMMA_LENGTHRED = 1368;
			///<summary>2番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_LENGTH2 = 1369;
			///<summary>GREENデータを変更するタグ指定</summary>
			public const int GAMMA_LENGTHGREEN = 1369;
			///<summary>3番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_LENGTH3 = 1370;
			///<summary>BLUEデータを変更するタグ指定</summary>
			public const int GAMMA_LENGTHBLUE = 1370;
			///<summary>4番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_LENGTH4 = 1371;
			///<summary>GREYデータを変更するタグ指定</summary>
			public const int GAMMA_LENGTHGREY = 1371;
			///<summary>GRAYデータを変更するタグ指定</summary>
			public const int GAMMA_LENGTHGRAY = 1371;
			///<summary>5番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_LENGTH5 = 1372;
			///<summary>6番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_LENGTH6 = 1373;
			///<summary>REDテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLE1 = 1384;
			///<summary>REDテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLERED = 1384;
			///<summary>GREENテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLE2 = 1385;
			///<summary>GREENテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLEGREEN = 1385;
			///<summary>BLUEテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLE3 = 1386;
			///<summary>BLUEテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLEBLUE = 1386;
			///<summary>GREYテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLE4 = 1387;
			///<summary>GREYテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLEGREY = 1387;
			///<summary>GRAYテーブルデータを変更するタグ指定</summary>
			public const int GAMMA_TABLEGRAY = 1387;
			///<summary>6番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_TABLE5 = 1388;
			///<summary>6番目の収録したガンマ設定を表す定義</summary>
			public const int GAMMA_TABLE6 = 1389;
			///<summary>TAG_GAMMATABLEを参照しない</summary>
			public const int GAMMA_FACTOR = 1390;
			///<summary>名刺管理ＯＰＴ</summary>
			public const int BARCODE = 1691;
			///<summary>名刺管理ＯＰＴ</summary>
			public const int BARCODE_OFF = 0;
			///<summary>名刺管理ＯＰＴ</summary>
			public const int BARCODE_ON = 1;
			///<summary>バーコードの種類		 (BAR_TYPE_NONE)なし (BAR_TYPE_EAN8)EAN-8 (BAR_TYPE_EAN13)EAN-13　2001/02/17　サポート仕様変更	 (BAR_TYPE_CODE39)CODE 39 (BAR_TYPE_CODE25_INTERLEAVED)Interleaved 2 Of 5 (BAR_TYPE_CODE25_MATRIX)MatrixTwo Of Five (BAR_TYPE_CODE25_DATALOGIC)SPARES DATA LOGIC (BAR_TYPE_CODE25_INDUSTRIAL)SPARESINDUSTRIAL (BAR_TYPE_PATCHCODE)PATCH CODE i-nigmaClLV-1（解読可能バージョンI） (BAR_TYPE_PATCH_II)PATCH Code i-n igmaClLV-2（解読可能バージョンII） (BAR_TYPE_PATCH_III)PATCH Code i-nigmaTYPE-3【パッチコードi-nigmaClTYPE-3(解読可能TYPE-3)】　2001/02/26 (BAR_TYPE_PATCH_TRANSFER)PATCH/TransferCodeClTYPE-4【パッチコードトランスファコードClTYPE-4】 (BAR_TYPE_CODABAR)CODABAR (BAR_TYPE_UPC_E)UPC-E (BAR_TYPE_CODE93)CODE 93 (BAR_TYPE_128)CODE 128【Microsoft Excelマクロでは、使用できません。】 (BAR_TYPE_POSTNET)POSTNET (BAR_TYPE_CODE25_AIRLINE)CODE 25 AIRLINE (BAR_TYPE_UPC_A)UPC-A (BAR_TYPE_MICR_E13B)MICR-E13B (BAR_TYPE_MICR_CMC7)MICR-CMC7 (BAR_TYPE_ADDON2)ADDON 2 (BAR_TYPE_ADDON5)ADDON 5 (BAR_TYPE_AUTO)自動設定 (BAR_TYPE_PATCH_I)PATCH Code i-nigmaClLV-1(BAR_TYPE_PATCH_II、BAR_TYPE_PATCH_III、BAR_TYPE_PATCH_TRANSFERとセット指定禁止)【旧サポート】 (BAR_TYPE_PATCH_IV)PATCH Code i-nigmaClLV-4 (BAR_TYPE_PATCH_VI)PATCH Code i-nigmaClLV-6	※i-nigmaClLV-4&5&6は、解読可能なものに限ります。規格外のPatchCodeは読み取れません。 (BAR_TYPE_CODABAR_START_STOP)CODABAR[Start/Stop] (BAR_TYPE_CODE39_ASCII)Extended-Code 39 (BAR_TYPE_CODE25_IATA)IATA 2 of 5 (BAR_TYPE_MSI)MSI (BAR_TYPE_PDF417)TWO-DIMENSIONALBARCODESYMBOLPDF417 (BAR_TYPE_UCC128)GS1-128 UCC/EAN-128 (BAR_TYPE_CODE25)BARCODE2OF5 (BAR_TYPE_CODE25_INVERT)BARCODE2OF5INVERT (BAR_TYPE_BCDMATRIX)BCD MATRIX 【DLLでは、CCAP_Barcode_Demo.exeにのみ搭載】 (BAR_TYPE_CODE32)Italian Pharmacy Code (BAR_TYPE_AZTEC)Aztec Code (BAR_TYPE_DATAMATRIX)DataMatrix Code (BAR_TYPE_MAXICODE)MaxiCode (BAR_TYPE_QRCODE)QR Code (BAR_TYPE_OCR)OCR (BAR_TYPE_RESERVED1)ExpansionCode (BAR_TYPE_RESERVED2)ExpansionCode (BAR_TYPE_RESERVED3)ExpansionCode (BAR_TYPE_BACK)逆方向設定	*/
			public const int BAR_TYPE = 1692;
			///<summary>NONE</summary>
			public const int BAR_TYPE_NONE = 0;
			///<summary>EAN8</summary>
			public const int BAR_TYPE_EAN8 = 1;
			///<summary>EAN13</summary>
			public const int BAR_TYPE_EAN13 = 2;
			///<summary>CODE39</summary>
			public const int BAR_TYPE_CODE39 = 3;
			///<summary>Interleaved 2 Of 5・・・CVS_BARCODE2OF5INVERT</summary>
			public const int BAR_TYPE_CODE25_INTERLEAVED = 4;
			///<summary>MatrixTwo Of Five</summary>
			public const int BAR_TYPE_CODE25_MATRIX = 5;
			///<summary>SPARES DATA LOGIC・・・CVS_SOLIDSTAR</summary>
			public const int BAR_TYPE_CODE25_DATALOGIC = 6;
			///<summary>SPARESINDUSTRIAL・・・CVS_BARCODEINDUSTRIAL2OF5</summary>
			public const int BAR_TYPE_CODE25_INDUSTRIAL = 7;
			///<summary>PATCH CODE i-nigmaClLV-1（解読可能バージョンI）</summary>
			public const int BAR_TYPE_PATCHCODE = 8;
			///<summary>PATCH Code i-n igmaClLV-2（解読可能バージョンII）</summary>
			public const int BAR_TYPE_PATCH_II = 9;
			///<summary>PATCH Code i-nigmaTYPE-3【パッチコードi-nigmaClTYPE-3(解読可能TYPE-3)】　2001/02/26</summary>
			public const int BAR_TYPE_PATCH_III = 10;
			///<summary>PATCH/TransferCodeClTYPE-4【パッチコードトランスファコードClTYPE-4】</summary>
			public const int BAR_TYPE_PATCH_TRANSFER = 11;
			///<summary>CODABAR</summary>
			public const int BAR_TYPE_CODABAR = 12;
			///<summary>UPC-E</summary>
			public const int BAR_TYPE_UPC_E = 13;
			///<summary>CODE 93</summary>
			public const int BAR_TYPE_CODE93 = 14;
			///<summary>CODE 128【Microsoft Excelマクロでは、使用できません。】</summary>
			public const int BAR_TYPE_128 = 15;
			///<summary>POSTNET</summary>
			public const int BAR_TYPE_POSTNET = 16;
			///<summary>CODE 25 AIRLINE</summary>
			public const int BAR_TYPE_CODE25_AIRLINE = 17;
			///<summary>UPC-A</summary>
			public const int BAR_TYPE_UPC_A = 18;
			///<summary>MICR-E13B</summary>
			public const int BAR_TYPE_MICR_E13B = 19;
			///<summary>MICR-CMC7</summary>
			public const int BAR_TYPE_MICR_CMC7 = 20;
			///<summary>ADDON 2</summary>
			public const int BAR_TYPE_ADDON2 = 21;
			///<summary>ADDON 5</summary>
			public const int BAR_TYPE_ADDON5 = 22;
			///<summary>自動設定</summary>
			public const int BAR_TYPE_AUTO = 23;
			///<summary>PATCH Code i-nigmaClLV-1(BAR_TYPE_PATCH_II、BAR_TYPE_PATCH_III、BAR_TYPE_PATCH_TRANSFERとセット指定禁止)【旧サポート】</summary>
			public const int BAR_TYPE_PATCH_I = 24;
			///<summary>PATCH Code i-nigmaClLV-4</summary>
			public const int BAR_TYPE_PATCH_IV = 25;
			///<summary>PATCH Code i-nigmaClLV-6	※i-nigmaClLV-4&5&6は、解読可能なものに限ります。規格外のPatchCodeは読み取れません。</summary>
			public const int BAR_TYPE_PATCH_VI = 26;
			///<summary>CODABAR[Start/Stop]</summary>
			public const int BAR_TYPE_CODABAR_START_STOP = 27;
			///<summary>Extended-Code 39</summary>
			public const int BAR_TYPE_CODE39_ASCII = 28;
			///<summary>IATA 2 of 5</summary>
			public const int BAR_TYPE_CODE25_IATA = 29;
			///<summary>MSI</summary>
			public const int BAR_TYPE_MSI = 30;
			///<summary>TWO-DIMENSIONALBARCODESYMBOLPDF417</summary>
			public const int BAR_TYPE_PDF417 = 31;
			///<summary>GS1-128 UCC/EAN-128</summary>
			public const int BAR_TYPE_UCC128 = 32;
			///<summary>BARCODE2OF5</summary>
			public const int BAR_TYPE_CODE25 = 33;
			///<summary>BARCODE2OF5INVERT</summary>
			public const int BAR_TYPE_CODE25_INVERT = 34;
			///<summary>BCD MATRIX 【DLLでは、CCAP_Barcode_Demo.exeにのみ搭載】</summary>
			public const int BAR_TYPE_BCDMATRIX = 35;
			///<summary>Italian Pharmacy Code</summary>
			public const int BAR_TYPE_CODE32 = 36;
			///<summary>Aztec Code</summary>
			public const int BAR_TYPE_AZTEC = 37;
			///<summary>DataMatrix Code</summary>
			public const int BAR_TYPE_DATAMATRIX = 38;
			///<summary>MaxiCode</summary>
			public const int BAR_TYPE_MAXICODE = 39;
			///<summary>QR Code</summary>
			public const int BAR_TYPE_QRCODE = 40;
			///<summary>OCR</summary>
			public const int BAR_TYPE_OCR = 41;
			///<summary>ExpansionCode</summary>
			public const int BAR_TYPE_RESERVED1 = 97;
			///<summary>ExpansionCode</summary>
			public const int BAR_TYPE_RESERVED2 = 98;
			///<summary>ExpansionCode</summary>
			public const int BAR_TYPE_RESERVED3 = 99;
			///<summary>逆方向設定	</summary>
			public const int BAR_TYPE_BACK = 1705;
			///<summary>指定した種類に同じものがあった時に何%までの違いならば同じと</summary>
			public const int BAR_TYPECOUNT = 1693;
			///<summary>バーの高さの下限（なおこの設定は、百分率で指定してください）<br/>※１００(総バー領域の１／１０)程度を目安にしてください。</summary>
			public const int BAR_MINHEIGHT = 1694;
			///<summary>バーの幅の下限</summary>
			public const int BAR_MINWIDTH = 4993;
			///<summary>検索方法</summary>
			public const int BAR_SEARCHORDER = 4994;
			///<summary>検索された検索した件数</summary>
			public const int BAR_SEARCHCOUNT = 1695;
			///<summary>最長バーコードか、すべてのバーコードかを設定 (TAG_BAR_FINDMAX_ALL)すべて検索を行う (TAG_BAR_FINDMAX_MAX)最長のもの、同じ長さのバーコードがあったら、両方</summary>
			public const int BAR_FINDMAX = 5010;
			///<summary>すべて検索を行う</summary>
			public const int TAG_BAR_FINDMAX_ALL = 0;
			///<summary>検索アングルの設定</summary>
			public const int BAR_SEARCHMODE = 1696;
			///<summary>水平方向検索</summary>
			public const int BAR_SEARCHMODE_HORT = 0;
			///<summary>垂直方向検索</summary>
			public const int BAR_SEARCHMODE_VERT = 1;
			///<summary>垂直方向検索後に水平方向検索</summary>
			public const int BAR_SEARCHMODE_VERTHORT = 2;
			///<summary>水平方向検索後に垂直方向検索</summary>
			public const int BAR_SEARCHMODE_HORTVERT = 3;
			///<summary>検索制限時間</summary>
			public const int BAR_SEARCHTIME = 1697;
			///<summary>検索方向</summary>
			public const int BAR_SEARCHDIRECTION = 1704;
			///<summary>前方向から検索（白地に黒バー／横地に白バー）</summary>
			public const int BAR_SEARCHDIRECTION_FORWARD = 0;
			///<summary>後方検索（白地に黒バー／黒地に白バー）</summary>
			public const int BAR_SEARCHDIRECTION_REVERSE = 1;
			///<summary>バーの幅と高さの比率の上限</summary>
			public const int BAR_MAXRATIO = 1698;
			///<summary>バーの数の下限</summary>
			public const int BAR_MINCOUNT = 1699;
			///<summary>バーの数の上限 </summary>
			public const int BAR_MAXCOUNT = 1700;
			///<summary>オートリードを行う／行わないの設定(表面スキャンのみ) (BAR_AUTOREADFRONT_ON) OFF (BAR_AUTOREADFRONT_OFF) ON	*/
			public const int BAR_AUTOREADFRONT = 1728;
			///<summary>オートリードをしない</summary>
			public const int BAR_AUTOREADFRONT_OFF = 0;
			///<summary>オートリードをする</summary>
			public const int BAR_AUTOREADFRONT_ON = 1;
			///<summary>オートリードを行う／行わないの設定(裏面スキャンのみ) (BAR_AUTOREADBACK_ON) OFF (BAR_AUTOREADBACK_OFF) ON	*/
			public const int BAR_AUTOREADBACK = 1729;
			///<summary>オートリードをしない</summary>
			public const int BAR_AUTOREADBACK_OFF = 0;
			///<summary> オートリードをする</summary>
			public const int BAR_AUTOREADBACK_ON = 1;
			///<summary>探す対象の指定 (BAR_SEARCHORIENTATION_OFF)探さない (BAR_SEARCHORIENTATION_ON)探す	</summary>
			public const int BAR_SEARCHORIENTATION = 1746;
			///<summary>探すバーコードの向いている方向の個数</summary>
			public const int BAR_ORIENTATIONCOUNT = 1755;
			///<summary>検索を行う／行わないの設定 (BAR_CHECKSUM_OFF) OFF (BAR_CHECKSUM_ON) ON	</summary>
			public const int BAR_CHECKSUM = 1747;
			///<summary>検索を行わない</summary>
			public const int BAR_CHECKSUM_OFF = 0;
			///<summary>検索を行う</summary>
			public const int BAR_CHECKSUM_ON = 1;
			///<summary>１次がけの直線カタチ状チェックを行う／行わないの設定 (BAR_SEARCHLINEAR_OFF) OFF (BAR_SEARCHLINEAR_ON) ON	</summary>
			public const int BAR_SEARCHLINEAR = 1748;
			///<summary>直線カタチ状のチェックを行わない</summary>
			public const int BAR_SEARCHLINEAR_OFF = 0;
			///<summary>直線カタチ状のチェックを行う</summary>
			public const int BAR_SEARCHLINEAR_ON = 1;
			///<summary>強調設定 (BAR_EMPHASIS_WHITE)白強調 (BAR_EMPHASIS_BLACK)紙強調 効かないものもあり	</summary>
			public const int BAR_EMPHASIS = 1749;
			///<summary>なし</summary>
			public const int BAR_EMPHASIS_NONE = 0;
			///<summary>白強調</summary>
			public const int BAR_EMPHASIS_WHITE = 1;
			///<summary>黒強調</summary>
			public const int BAR_EMPHASIS_BLACK = 2;
			///<summary>ドライバ画像の斜めの度合い</summary>
			public const int BAR_SKEW = 1750;
			///<summary>認識したバーコードの幅</summary>
			public const int BAR_WIDTH = 1751;
			///<summary>認識したバーコードの幅</summary>
			public const int BAR_SEARCHX = 1752;
			///<summary>X方向の検索サイズ（縦方向の髪）</summary>
			public const int BAR_SEARCHY = 1753;
			///<summary>バーコードの候補を探す方法 (BAR_EXAMINE_OFF)すぐに見つけて高速化 (BAR_EXAMINE_ON)全部の線をチェックする きれいな画像での速度低下	*/
			public const int BAR_EXAMINE = 1754;
			///<summary>高速化</summary>
			public const int BAR_EXAMINE_OFF = 0;
			///<summary>きれいな画像での速度低下</summary>
			public const int BAR_EXAMINE_ON = 1;
			///<summary>どの程度きれいな画像からバーコードを見つけるかの指定 (BAR_IMAGEQUALITY_AUTO)自動設定 (BAR_IMAGEQUALITY_MATRIX)マトリックス (BAR_IMAGEQUALITY_DITHERED)ディザ 大きいほどきれいな画像	*/
			public const int BAR_IMAGEQUALITY = 1756;
			///<summary>自動設定</summary>
			public const int BAR_IMAGEQUALITY_AUTO = 0;
			///<summary>マトリックス</summary>
			public const int BAR_IMAGEQUALITY_MATRIX = -1;
			///<summary>ディザ</summary>
			public const int BAR_IMAGEQUALITY_DITHERED = -2;
			///<summary>認識したバーコードの個数</summary>
			public const int BAR_MAXONLINE = 1757;
			///<summary>認識したバーコードの最大値</summary>
			public const int BAR_MAXONPAGE = 1758;
			///<summary>認識したバーコードの最小値</summary>
			public const int BAR_MINONPAGE = 4995;
			///<summary>認識準備を行うバーコードの高さの指定（mm単位）</summary>
			public const int BAR_EXPECTEDWIDTH = 4996;
			///<summary>認識準備を行うバーコードの高さの指定（mm単位）</summary>
			public const int BAR_EXPECTEDHEIGHT = 4997;
			///<summary>バーコード上の最低文字数</summary>
			public const int BAR_MINCHARS = 4998;
			///<summary>Barcodeの正確な数値</summary>
			public const int BAR_EXACTLENGTH = 4999;
			///<summary>Barcodeの正確な数値</summary>
			public const int BAR_EXACTLENGTH_NO = 0;
			///<summary>Barcodeの正確な数値</summary>
			public const int BAR_EXACTLENGTH_YES = 1;
			///<summary>バーコードのコントラスト</summary>
			public const int BAR_CONTRAST = 5000;
			///<summary>>認識したバーコードの種類</summary>
			public const int BARDATA_TYPE = 1730;
			///<summary>認識したバーコードのX位置</summary>
			public const int BARDATA_XPOSITION = 1731;
			///<summary>見つけたのバーコードの位置</summary>
			public const int BARDATA_YPOSITION = 1732;
			///<summary>認識したバーコードの幅</summary>
			public const int BARDATA_WIDTH = 1733;
			///<summary>認識したバーコードの高さ</summary>
			public const int BARDATA_LENGTH = 1734;
			///<summary>見つけたのバーコードの文字列</summary>
			public const int BARDATA_TEXT = 1735;
			///<summary>認識したバーコードの向いている方向</summary>
			public const int BARDATA_ORIENTATION = 1736;
			///<summary>バーコードを見つけるのにかかった時間</summary>
			public const int BARDATA_SEARCHTIME = 1737;
			///<summary>バーコードの情報</summary>
			public const int BARDATA_QUALITY = 1738;
			///<summary>バーコードのチェックサムが正しい/正しくないを示す情報</summary>
			public const int BARDATA_CHECKSUM = 1739;
			///<summary>確認音の有無</summary>
			public const int BAR_CONFIRMATIONTONE = 5715;
			///<summary>認識したパッチコードの補正の強さを取得する (BAR_TRANSFERPATCHLEVEL_0)パッチトランスファコードの補正(状態良い)で検証 (BAR_TRANSFERPATCHLEVEL_1)パッチトランスファコードの補正(通常)で検証 (BAR_TRANSFERPATCHLEVEL_2)パッチトランスファコードの補正(汚れあり)で検証 (BAR_TRANSFERPATCHLEVEL_3)パッチトランスファコードの補正(判定甘い)で検証 (BAR_TRANSFERPATCHLEVEL_4)パッチコードClLV-1の補正で検証	※CVS、CCAPインタフェースでは、設定できません。	*/
			public const int BAR_TRANSFERPATCHLEVEL = 5716;
			/// <summary>画像読み取り表面の指定時に使われるタグ</summary>
			/// <remarks>GET_CPAPIファンクションでのみ含まれます</remarks>
			public const int SCANTYPE = 0x0514;
			/// <summary>不明</summary>
			public const int SCANTYPE_AUTOMATIC = 1;
			/// <summary>取り込み対象平原稿台</summary>
			public const int SCANTYPE_FLATBED = 2;
			/// <summary>取り込み対象ADF</summary>
			public const int SCANTYPE_FEEDER = 3;
			/// <summary>取り込み対象リバーシブルADF</summary>
			public const int SCANTYPE_DUPLEX = 4;
			/// <summary>dLVL機能を使用する/使用しないを指定TAG<br/>dLVL機能を使用しない時の設定値は 0、<br/>dLVL機能を使用する時は1以上の値を設定します。<br/>dLVL機能が不要な場合は”０”を指定ください。</summary>
			public const int AUTOREMOVE_WHITE_PAGES = 0x1540;
			/// <summary>
			/// Passed as 0 by SetScanParam to disable the long-document handling.
			/// </summary>
			public const int CEI_FOLDLARGESIZE = 0x0727;
			/// <summary>キャラクタの方向を設定するTAG</summary>
			public const int ORIENTATION = 274;
			/// <summary>横から、そして、上</summary>
			public const int ORIENTATION_PORT = 1;
			/// <summary>上から、そして、右</summary>
			public const int ORIENTATION_LAND = 2;
			/// <summary>右から、そして、下</summary>
			public const int ORIENTATION_180 = 3;
			/// <summary>下から、そして、左</summary>
			public const int ORIENTATION_270 = 4;
			/// <summary>上から、そして、左</summary>
			public const int ORIENTATION_PORTM = 5;
			/// <summary>右から、そして、上</summary>
			public const int ORIENTATION_LANDM = 6;
			/// <summary>
			/// Mirrored variants continuing the numbering of ORIENTATION_PORTM and
			/// ORIENTATION_LANDM.
			/// </summary>
			public const int ORIENTATION_180M = 7;
			public const int ORIENTATION_270M = 8;
			/// <summary>イメージの方向を設定するTAG</summary>
			public const int SCANORIENTATION = 275;
			/// <summary>横から、そして、上</summary>
			public const int SCANORIENTATION_PORT = 1;
			/// <summary>上から、そして、右</summary>
			public const int SCANORIENTATION_LAND = 2;
			/// <summary>右から、そして、下</summary>
			public const int SCANORIENTATION_180 = 3;
			/// <summary>下から、そして、左 </summary>
			public const int SCANORIENTATION_270 = 4;
			/// <summary>上から、そして、左</summary>
			public const int SCANORIENTATION_PORTM = 5;
			/// <summary>右から、そして、上</summary>
			public const int SCANORIENTATION_LANDM = 6;
			/// <summary>
			/// Mirrored variants continuing the numbering of SCANORIENTATION_PORTM and
			/// SCANORIENTATION_LANDM.
			/// </summary>
			public const int SCANORIENTATION_180M = 7;
			public const int SCANORIENTATION_270M = 8;
			/// <summary>データの方向を設定するTAG</summary>
			public const int DATAORIENTATION = 276;
			/// <summary>イメージデータのレイアウトの設定 (DATAORIENTATION_PORT)イメージデータが行の始まりから一つに並んでいます。 (DATAORIENTATION_LAND)イメージデータがカラムの始まりから一つに並んでいます。 (DATAORIENTATION_180)イメージデータが行の終わりから始まって、一つずつ先頭に並んでいます。 (DATAORIENTATION_270)イメージデータがカラムの終わりから始まって、一つずつ先頭に並んでいます。 (DATAORIENTATION_PORTM〜DATAORIENTATION_270M)微少等高線モードでは、このモードしか使用できません。</summary>
			public const int DATAORIENTATION_PORT = 1;
			/// <summary>
			/// Values 1 to 8 follow the same order as the ORIENTATION constants.
			/// </summary>
			public const int DATAORIENTATION_LAND = 2;
			public const int DATAORIENTATION_180 = 3;
			public const int DATAORIENTATION_270 = 4;
			public const int DATAORIENTATION_PORTM = 5;
			public const int DATAORIENTATION_LANDM = 6;
			public const int DATAORIENTATION_180M = 7;
			public const int DATAORIENTATION_270M = 8;
			/// <summary> TIFFファイルに保存されてきたグレースケールデータの解釈の仕方を設定するTAG
			 /// <remarks>PHOTOMETRICINTERPRETATION_WHITE0（白 0） PHOTOMETRICINTERPRETATION_WHITE1（白 255）を指定の場合、<br/>Set_ImageQualityの TAG.IMAGEQUALITY_DITHERED および TAG.IMAGEQUALITY_MATOLIXは使用できません </remarks>
			/// </summary>
			public const int PHOTOMETRICINTERPRETATION = 262;
			/// <summary>グレースケール・データがピクセルあたり 255（黒）バイト指定。0=白 </summary>
			public const int PHOTOMETRIC_WHITE0 = 0;
			/// <summary>グレースケール・データがピクセルあたり 0（黒）バイト指定。255=白 0</summary>
			public const int PHOTOMETRIC_WHITE1 = 1;
			/// <summary>RGBフルカラー</summary>
			public const int PHOTOMETRIC_RGB = 2;
			/// <summary>パレットカラー</summary>
			public const int PHOTOMETRIC_PALETTE = 3;
			/// <summary>YCbCr</summary>
			public const int PHOTOMETRIC_YCBCR = 6;
			/// <summary>BGRフルカラー</summary>
			public const int PHOTOMETRIC_BGR = 0x78;
			/// <summary>指定禁止※弊社内部利用で使用している値です。
			/// <para>値を指定したTIFFファイルは、最終的にイメージビューアがDIBに変換して表示する際は、このモードのDIBとなります。</para>
			/// <para>グレースケールデータは、グレー（0－255）の明度で保持されてきますが、</para>
			/// <para>ディザリングやパレットが指定されていないモードの場合は、グレー（0－255）として扱われます。</para>
			/// </summary>
			public const int PHOTOMETRIC_WHITE0OR1 = 50000;

		}
	}
}
