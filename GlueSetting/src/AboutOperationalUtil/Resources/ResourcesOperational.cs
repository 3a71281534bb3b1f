namespace AboutOperationalUtil.Resources
{
    /// <summary>
    /// What happened (the content column of the operation log).
    /// </summary>
    public static class ResourcesOperationalContent
    {
        public const string StartedLogin = "ログインを開始しました。";
        public const string FinishedLogin = "ログインしました。";
        public const string FailedLogin = "ログインに失敗しました。";
        public const string FinishedShutdown = "終了しました。";
    }

    /// <summary>
    /// The kind of operation (the type column).
    /// </summary>
    public static class ResourcesOperationalType
    {
        public const string LoginAndShutdown = "ログイン・終了";
    }

    /// <summary>
    /// The operation within its kind (the sub-type column).
    /// </summary>
    public static class ResourcesOperationalType2
    {
        public const string Login = "ログイン";
        public const string Shutdown = "終了";
    }
}
