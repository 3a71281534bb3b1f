/*
 * Overrides the preview mouse-down to toggle a tag's selection on each click. It walks up the
 * visual tree from the clicked element to the nearest TreeViewItem, leaves an expander click to
 * the default handling, and otherwise flips the item's TagViewModel selection and paints the item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Hammock.TransferTool.ViewModel;

namespace Hammock.TransferTool.UserControls
{
    /// <summary>
    /// タグを複数選択するツリー: 項目をクリックするたびに、そのタグ (TagViewModel) の選択を切り替える。
    /// 展開ボタンのクリックはそのまま展開・折りたたみにする
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;
            // Stops at the first TreeViewItem or at the top of the visual tree.
            while (element != null && !(element is TreeViewItem))
            {
                // A ToggleButton met on the way is the expander, so the click keeps its default
                // expand or collapse.
                if (element is ToggleButton)
                {
                    base.OnPreviewMouseLeftButtonDown(e);
                    return;
                }
                element = VisualTreeHelper.GetParent(element);
            }
            // Tags marked Unselectable and items without a TagViewModel fall through to the
            // default handling.
            if (element is TreeViewItem item && item.DataContext is TagViewModel tag && !tag.Unselectable)
            {
                tag.IsSelected = !tag.IsSelected;
                // The background is set here and changes only on a click.
                item.Background = tag.IsSelected ? SystemColors.HighlightBrush : Brushes.Transparent;
                // Marking the event handled stops the TreeView's own single selection.
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
