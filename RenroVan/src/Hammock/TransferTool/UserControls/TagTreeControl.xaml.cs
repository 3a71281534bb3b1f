/*
 * Code-behind for a tag tree with a search box. Wheel events are passed on to the parent, and
 * Return in the search box runs the view model's search command. On Loaded the control registers
 * itself as a tags observer with the view model's tag creator, if one is set. On each TagAdded
 * call it walks the tree, expanding and realizing containers level by level, to find the new tag's
 * item and scroll it into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AboutWpfControl;
using Hammock.TransferTool.ViewModel;

namespace Hammock.TransferTool.UserControls
{
    public partial class TagTreeControl : UserControl, ITagsObserver
    {
        public TagTreeControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// This is the same forwarding as in the selected-tags list: the tree does not scroll
        /// itself, and the wheel event is raised again on its parent with the original delta.
        /// </summary>
        private void tagTree_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            var parent = ((Control)sender).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }

        /// <summary>
        /// Only Return starts a search, and only when the command reports that it can run. Other
        /// keys are left to the text box.
        /// </summary>
        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var vm = (TagTreeControlViewModel)DataContext;
                if (vm.SearchTagsCommand.CanExecute(null))
                {
                    vm.SearchTagsCommand.Execute(null);
                }
            }
        }

        #region ITagsObserver
        /// <summary>
        /// Depth-first search for the container whose DataContext is the given item. Each
        /// TreeViewItem visited is expanded and its template applied, so that child containers
        /// exist before ContainerFromIndex is asked for them. Children whose container is still
        /// null are skipped. It returns null when container is null or the item is not found.
        /// </summary>
        private TreeViewItem GetTreeViewItem(ItemsControl container, object item)
        {
            if (container != null)
            {
                if (container.DataContext == item)
                {
                    return container as TreeViewItem;
                }

                //Expand the current container
                if (container is TreeViewItem && !((TreeViewItem)container).IsExpanded)
                {
                    // A collapsed item has no generated child containers, so it is expanded before
                    // its children are searched.
                    container.SetValue(TreeViewItem.IsExpandedProperty, true);
                }

                //Try to generate the ItemsPresenter and the ItemsPanel.
                //by calling ApplyTemplate.
                container.ApplyTemplate();
                // First looks for an ItemsPresenter named ItemsHost in the template. When there is
                // none, it searches the visual tree, and if that also fails it forces a layout
                // pass and searches again.
                var itemsPresenter = (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    // The Tree template has not named the ItemsPresenter, 
                    // so walk the descendents and find the child.
                    itemsPresenter = this.FindVisualChild<ItemsPresenter>(container);
                    if (itemsPresenter == null)
                    {
                        container.UpdateLayout();
                        itemsPresenter = this.FindVisualChild<ItemsPresenter>(container);
                    }
                }

                // The items panel is taken to be the presenter's first visual child. Its Children
                // property is read only for the side effect described below.
                var itemsPanel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);
                // Ensure that the generator for this panel has been created.
#pragma warning disable 168
                UIElementCollection children = itemsPanel.Children;
#pragma warning restore 168

                // Children are checked in index order, so the first match found depth-first is
                // returned.
                for (int i = 0, count = container.Items.Count; i < count; i++)
                {
                    var subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);

                    //Search the next level for the object.
                    if (subContainer != null)
                    {
                        // Each realized child is scrolled into view before its own subtree is
                        // searched, so the view follows the search down the tree.
                        subContainer.BringIntoView();

                        TreeViewItem resultContainer = GetTreeViewItem(subContainer, item);
                        if (resultContainer != null)
                        {
                            return resultContainer;
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Depth-first search below visual for the first descendant of type T. A child is checked
        /// before its own descendants. Returns null when there is no match.
        /// </summary>
        private T FindVisualChild<T>(Visual visual) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    var correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }

                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Observer callback for a newly added tag. The matching item is scrolled into view, and
        /// nothing happens when it cannot be found.
        /// </summary>
        public void TagAdded(TagViewModel tagViewModel)
        {
            var item = GetTreeViewItem(tagTree, tagViewModel);
            if (item != null)
            {
                item.BringIntoView();
            }
        }
        #endregion 

        /// <summary>
        /// Assumes DataContext is a TagTreeControlViewModel by the time the control has loaded. A
        /// tree without a tag creator registers nothing.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = (TagTreeControlViewModel)DataContext;
            if (vm.MyTagCreator != null)
            {
                vm.MyTagCreator.AddTagsObserver(this);
            }
        }
    }
}
