namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// OCR要求種別を定義します。
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// オペレーター入力処理(OPR)。
        /// <para>OCR2.0時代に提供していた「OPRエンジン」と同等の機能を提供します。</para>
        /// </summary>
        Operator = 0,

        /// <summary>
        /// OCR処理 + オペレーター入力処理(OCR/OPR)。
        /// <para>「OCRエンジン（Star）」 + 「OPRエンジン」とほぼ同等の機能を提供します。</para>
        /// </summary>
        OCR = 1,

        /// <summary>
        /// Requests as 004 sends them: bypass (BypassOption "1") or MC otherwise.
        /// </summary>
        BYPASS = 2,
        MC = 3
    }
}
