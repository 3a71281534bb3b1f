using System.Windows;

namespace AboutWpfControl
{
    ////////////////////////////////////////////////////////////////////////
    // 入力GUI拡張用のインターフェースと入力型
    ////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// 入力GUI
    /// </summary>
    public interface ISearchBoxInputControl
    {
        /// <summary>
        /// 設定
        /// </summary>
        SearchBoxInputSetting InputSetting { get; }

        /// <summary>
        /// コントロールをロードする。コントロールは特定のプロパティのみを入力可能とすることができるため
        /// 設定で該当プロパティのみを指定してロードするために必要
        /// 事後的に設定を編集するためには使えない。
        /// </summary>
        /// <param name="setting">設定</param>
        void LoadControl(SearchBoxInputSetting setting);

        /// <summary>
        /// 検索条件式
        /// </summary>
        /// <returns>
        /// 条件式
        /// </returns>
        string GetQuery();
    }
}
