/*
 * Hosts an organization tree whose items come from an OrganizationTreeViewModel held in
 * DataContext, and forwards selection changes as ItemSelectionChanged. SetItems loads new
 * organizations into that view model and raises the same event, so listeners re-read SelectedItem
 * after a reload. Expanding a node scrolls it into view.
 */
namespace RenroVan.UserControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using RenroVan.Model;
    using RenroVan.ViewModel;

    /// <summary>
    /// OrganizationTreeControl.xaml の相互作用ロジック
    /// </summary>
    public partial class OrganizationTreeControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public OrganizationTreeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ツリーアイテム選択
        /// </summary>
        public event EventHandler ItemSelectionChanged;

        /// <summary>
        /// 選択アイテム取得
        /// </summary>
        public ViewModel.Organization SelectedItem
        {
            // Casts the tree's selected item, so the tree's items must be ViewModel.Organization
            // objects; null when nothing is selected.
            get { return (ViewModel.Organization)organizationTree.SelectedItem; }
        }

        /// <summary>
        /// 組織ツリー アイテム選択イベント処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">追加データ イベント</param>
        private void organizationTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.ItemSelectionChanged != null)
            {
                this.ItemSelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// ツリーアイテム設定
        /// </summary>
        internal void SetItems(Organizations organizations)
        {
            ((OrganizationTreeViewModel)DataContext).SetOrganizations(organizations);
            // Raised after the view model is updated even if the selection did not change, so
            // subscribers can refresh from the new tree.
            if (this.ItemSelectionChanged != null)
            {
                this.ItemSelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// treeview expanded イベント
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントオブジェクト</param>
        private void organizationTree_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded is routed, so OriginalSource is the item actually expanded, possibly deep
            // in the tree; sources that are not tree items are ignored.
            TreeViewItem theTreeViewItem = e.OriginalSource as TreeViewItem;
            if (theTreeViewItem != null)
            {
                theTreeViewItem.BringIntoView();
            }
        }
    }
}
