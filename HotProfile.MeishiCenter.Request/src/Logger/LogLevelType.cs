namespace HotProfile.MeishiCenter.Request.Logger
{
    /// <summary>
    /// ログレベル予測値の定義です。
    /// </summary>
    public enum LogLevelType
    {
        /// <summary>
        /// Higher numbers are more severe; Unknown sits below Trace.
        /// </summary>
        Fatal = 5,
        Error = 4,
        Warn = 3,
        Info = 2,
        Debug = 1,
        Trace = 0,
        Unknown = -1,
        /// <summary>
        /// Used by 004's log delegate (written there as Info).
        /// </summary>
        Alert = 6
    }
}
