/*
 * Tree node that extends NTNode with a link to its parent, its own collection of child nodes and a
 * selection flag that raises a change notice. The constructor passes the display data to the base
 * class and keeps the parent, the children and the initial selection in this class.
 */
using AboutWpf;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AboutWpf
{
    /// <summary>
    /// アプリケーション ツリーノードクラス
    /// </summary>
    public class ContainerTreeNode : NTNode
    {
        /// <summary>
        /// Stays null for a node built without a parent.
        /// </summary>
        private ContainerTreeNode m_parentNode = null;
        public ContainerTreeNode ParentNode
        {
            get { return this.m_parentNode; }
            set { this.m_parentNode = value; }
        }

        /// <summary>
        /// The constructor passes null to the base class for its collection argument, so a node's
        /// children are reached only through this property.
        /// </summary>
        private ObservableCollection<ContainerTreeNode> m_treeNodes = null;
        /// <summary>
        /// TreeNodes ObservableCollectionのアクセス用
        /// </summary>
        public ObservableCollection<ContainerTreeNode> TreeNodes
        {
            get { return this.m_treeNodes; }
            set { this.m_treeNodes = value; }
        }

        private bool m_isSelected = false;
        /// <summary>
        /// IsSelected bool変数のアクセス用
        /// </summary>
        public bool IsSelected
        {
            get { return this.m_isSelected; }
            set
            {
                // The notice is raised only when the value really changes, so setting the current
                // value again does nothing.
                if (value != this.m_isSelected)
                {
                    this.m_isSelected = value;
                    this.NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public ContainerTreeNode(string title, long count, string option, bool expand, BitmapImage source, object tag
            , ObservableCollection<ContainerTreeNode> nodes, bool isChecked, Visibility checkVisibility
            , bool isLoaded, ContainerTreeNode parentNode, bool isSelected)
            : base(title, count, option, expand, source, tag, null, isChecked, checkVisibility, isLoaded)
        {
            this.m_parentNode = parentNode;
            this.m_treeNodes = nodes;
            // Assigned to the field directly, so building a node raises no IsSelected notice.
            this.m_isSelected = isSelected;
        }
    }
}
