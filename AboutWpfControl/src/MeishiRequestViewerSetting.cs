/*
 * Groups the query options, document filter and theme colors that configure the request viewer.
 */
namespace AboutWpfControl
{
    /// <summary>
    /// [Meishi Request Viewer]の設定クラス
    /// </summary>
    public class MeishiRequestViewerSetting
    {
        public MeishiRequestQueryOption QueryOption { get; set; }
        public MeishiRequestFilter Filter { get; set; }
        public MeishiRequestThemeColors Theme { get; set; }

    }
}
