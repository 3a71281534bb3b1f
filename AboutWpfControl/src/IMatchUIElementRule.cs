using System.Windows;

namespace AboutWpfControl
{
    /// <summary>
    /// UIElement の判定ロジック
    /// </summary>
    public interface IMatchUIElementRule
    {
        /// <summary>
        /// 判定.
        /// </summary>
        /// <param name="element">UIElement.</param>
        /// <returns>判定結果を判定し、条件を満たす場合は true.</returns>
        bool Match(DependencyObject element);
    }
}
