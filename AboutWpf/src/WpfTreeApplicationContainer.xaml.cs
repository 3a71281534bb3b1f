using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AboutPlugin;
using AboutUtil;

namespace AboutWpf
{
    /// <summary>
    /// The library tree: a package with its applications (packages nested), each with its resource
    /// containers. Each node's Tag is the plug-in or resource container it stands for.
    /// </summary>
    public partial class WpfTreeApplicationContainer : UserControl
    {
        private ObservableCollection<ContainerTreeNode> m_nodes = new ObservableCollection<ContainerTreeNode>();
        private string m_expandBasePath = null;
        private string m_expandAppPath = null;

        /// <summary>
        /// Raised when another node is selected.
        /// </summary>
        public event EventHandler SelectedNodeChanged;

        public WpfTreeApplicationContainer()
        {
            InitializeComponent();
            this.treeView.ItemsSource = m_nodes;
        }

        /// <summary>
        /// The plug-in (IAboutPlugin) or resource container (IAboutResourceContainer) of the
        /// selected node; null when nothing is selected.
        /// </summary>
        public object SelectedNode
        {
            get { return (this.treeView.SelectedItem as ContainerTreeNode)?.Tag; }
        }

        /// <summary>
        /// The node above the selected one; null at the top of the tree or without a selection.
        /// </summary>
        public ContainerTreeNode ParentNode
        {
            get { return (this.treeView.SelectedItem as ContainerTreeNode)?.ParentNode; }
        }

        public ContextMenu TreeContextMenu
        {
            get { return this.treeView.ContextMenu; }
            set { this.treeView.ContextMenu = value; }
        }

        public ObservableCollection<ContainerTreeNode> GetNodeCollection()
        {
            return m_nodes;
        }

        /// <summary>
        /// Shows nodes of another tree (the same node objects).
        /// </summary>
        public void SetNodeCollection(ObservableCollection<ContainerTreeNode> nodes)
        {
            m_nodes = nodes;
            this.treeView.ItemsSource = nodes;
        }

        /// <summary>
        /// The folder of the first package at the top of the tree.
        /// </summary>
        public string GetRootDir()
        {
            var root = m_nodes.Select(n => n.Tag as IAboutPlugin).FirstOrDefault(p => p != null);
            return root == null ? null : root.AppPath;
        }

        /// <summary>
        /// The next AddPackage expands the node of basePath and selects (and shows) the node of
        /// appPath.
        /// </summary>
        public void SetExpandNode(string basePath, string appPath)
        {
            m_expandBasePath = basePath;
            m_expandAppPath = appPath;
        }

        /// <summary>
        /// Adds a package (or application) with everything below it under parent, or at the top
        /// when parent is null. A node of the same folder already there is replaced, so loading
        /// the tree again does not show it twice.
        /// </summary>
        public void AddPackage(ContainerTreeNode parent, IAboutPlugin package)
        {
            ObservableCollection<ContainerTreeNode> nodes = parent == null ? m_nodes : parent.TreeNodes;
            ContainerTreeNode node = CreateNode(package, parent);
            ContainerTreeNode old = nodes.FirstOrDefault(n => n.Tag is IAboutPlugin && IsSamePath(((IAboutPlugin)n.Tag).AppPath, package.AppPath));
            if (old != null)
                nodes[nodes.IndexOf(old)] = node;
            else
                nodes.Add(node);

            // Opens the way down to the node to select.
            foreach (ContainerTreeNode selected in AllNodes(node).Where(n => n.IsSelected))
            {
                for (ContainerTreeNode up = selected.ParentNode; up != null; up = up.ParentNode)
                    up.IsExpanded = true;
            }
        }

        private ContainerTreeNode CreateNode(IAboutPlugin app, ContainerTreeNode parent)
        {
            var children = new ObservableCollection<ContainerTreeNode>();
            var node = new ContainerTreeNode(app.AppTitle, 0, string.Empty, IsSamePath(app.AppPath, m_expandBasePath),
                GlueUtility.ConvertImageToWpfBitmap(app.Image), app, children, false, Visibility.Collapsed, true,
                parent, IsSamePath(app.AppPath, m_expandAppPath));

            IAboutPluginPackage package = app as IAboutPluginPackage;
            if (package != null && package.Applications != null)
            {
                foreach (IAboutPlugin child in package.Applications.Where(a => a != null))
                    children.Add(CreateNode(child, node));
            }
            if (app.Resources != null)
            {
                foreach (IAboutResourceContainer resource in app.Resources.Where(r => r != null))
                {
                    children.Add(new ContainerTreeNode(resource.Name, 0, string.Empty, false, LoadImage(resource.ImagePath), resource,
                        new ObservableCollection<ContainerTreeNode>(), false, Visibility.Collapsed, true, node, false));
                }
            }
            return node;
        }

        private static System.Collections.Generic.IEnumerable<ContainerTreeNode> AllNodes(ContainerTreeNode node)
        {
            yield return node;
            foreach (ContainerTreeNode child in node.TreeNodes ?? new ObservableCollection<ContainerTreeNode>())
                foreach (ContainerTreeNode n in AllNodes(child))
                    yield return n;
        }

        private static bool IsSamePath(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                return false;
            return string.Equals(Path.GetFullPath(a).TrimEnd('\\', '/'), Path.GetFullPath(b).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The image of a resource container; none when its file is missing or unreadable.
        /// </summary>
        private static BitmapImage LoadImage(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return null;
                return new BitmapImage(new Uri(Path.GetFullPath(path)));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("画像の読み込みに失敗しました。" + path, ex, typeof(WpfTreeApplicationContainer).FullName + ".LoadImage");
                return null;
            }
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedNodeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
