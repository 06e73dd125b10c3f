// Stand-in for the Jam.Shell library: a tree of local folders (System.IO, no Windows shell),
// filled as nodes are expanded. A node's Tag is its ShellTreeNode.
using System;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class ShellTreeView : TreeView, IShellControl
    {
        private ShellControlConnector shellControlConnector;
        private ShellFolder rootedAt = ShellFolder.Desktop;
        private ShellFolder specialFolder = ShellFolder.Desktop;
        private bool showFiles;
        private bool showing;

        public ShellTreeView()
        {
            AllowDrop = true;
            HideSelection = false;
            RootedAt = rootedAt;
        }

        public event EventHandler<BeforeShellDropEventArgs> BeforeShellDrop;

        public ShellControlConnector ShellControlConnector
        {
            get => shellControlConnector;
            set
            {
                shellControlConnector?.Remove(this);
                shellControlConnector = value;
                shellControlConnector?.Add(this);
            }
        }

        /// <summary>
        /// Whether files are shown under their folders as well.
        /// </summary>
        public bool ShowFiles
        {
            get => showFiles;
            set
            {
                showFiles = value;
                RootedAt = rootedAt;
            }
        }

        /// <summary>
        /// The top node of the tree.
        /// </summary>
        public ShellFolder RootedAt
        {
            get => rootedAt;
            set
            {
                rootedAt = value;
                Nodes.Clear();
                TreeNode root = CreateNode(ItemIdList.FromShellFolder(value), null);
                Nodes.Add(root);
                Fill(root);
                root.Expand();
            }
        }

        /// <summary>
        /// The folder that is opened and shown to the connected controls.
        /// </summary>
        public ShellFolder SpecialFolder
        {
            get => specialFolder;
            set
            {
                specialFolder = value;
                ItemIdList folder = ItemIdList.FromShellFolder(value);
                Display(folder);
                shellControlConnector?.ChangeFolder(this, folder);
            }
        }

        void IShellControl.ShowFolder(ItemIdList folder)
        {
            Display(folder);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ShellControlConnector = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            base.OnBeforeExpand(e);
            Fill(e.Node);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (showing || !(e.Node.Tag is ShellTreeNode node))
            {
                return;
            }

            if (node.IsFolder)
            {
                shellControlConnector?.ChangeFolder(this, node.AbsoluteItemIdList);
            }
            else
            {
                shellControlConnector?.ChangeFile(this, node.AbsoluteItemIdList);
            }
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            string path = ((e.Item as TreeNode)?.Tag as ShellTreeNode)?.FullPath;
            if (!string.IsNullOrEmpty(path))
            {
                DoDragDrop(new DataObject(DataFormats.FileDrop, new[] { path }), DragDropEffects.Copy);
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effect = DragDropEffects.Copy;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            System.Drawing.Point point = PointToClient(new System.Drawing.Point(e.X, e.Y));
            var node = GetNodeAt(point)?.Tag as ShellTreeNode;
            BeforeShellDrop?.Invoke(this, new BeforeShellDropEventArgs(e.Data, node != null && node.IsFolder ? node : null));
        }

        /// <summary>
        /// Selects and opens the node of a folder, expanding the nodes above it.
        /// </summary>
        private void Display(ItemIdList folder)
        {
            TreeNode node = FindNode(Nodes, folder.Path);
            if (node == null)
            {
                return;
            }

            showing = true;
            SelectedNode = node;
            node.Expand();
            node.EnsureVisible();
            showing = false;
        }

        /// <summary>
        /// Puts a folder's items under its node the first time it is needed.
        /// </summary>
        private void Fill(TreeNode node)
        {
            if (node.Nodes.Count == 1 && node.Nodes[0].Tag == null)
            {
                node.Nodes.Clear();
                foreach (ItemIdList child in ((ShellTreeNode)node.Tag).AbsoluteItemIdList.GetChildren(showFiles))
                {
                    node.Nodes.Add(CreateNode(child, node));
                }
            }
        }

        private static TreeNode CreateNode(ItemIdList item, TreeNode parent)
        {
            bool isFolder = item.IsFolder;
            var node = new TreeNode(item.Name) { Tag = new ShellTreeNode(item, item.Name, parent?.Tag as ShellTreeNode, isFolder) };
            if (isFolder)
            {
                // Stands for the children until the node is expanded.
                node.Nodes.Add(new TreeNode());
            }

            return node;
        }

        /// <summary>
        /// Paths are compared without case and without a trailing separator; the computer (empty
        /// path) is above every path.
        /// </summary>
        private TreeNode FindNode(TreeNodeCollection nodes, string path)
        {
            string key = Key(path);
            foreach (TreeNode node in nodes)
            {
                if (!(node.Tag is ShellTreeNode item))
                {
                    continue;
                }

                string nodeKey = Key(item.FullPath);
                if (string.Equals(nodeKey, key, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }

                bool above = nodeKey.Length == 0
                    || key.Length > nodeKey.Length
                    && key.StartsWith(nodeKey, StringComparison.OrdinalIgnoreCase)
                    && (IsSeparator(key[nodeKey.Length]) || IsSeparator(nodeKey[nodeKey.Length - 1]));
                if (above)
                {
                    Fill(node);
                    node.Expand();
                    TreeNode found = FindNode(node.Nodes, path);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private static string Key(string path)
        {
            string trimmed = path.TrimEnd('\\', '/');
            return trimmed.Length == 0 ? path : trimmed;
        }

        private static bool IsSeparator(char c)
        {
            return c == '\\' || c == '/';
        }
    }
}
