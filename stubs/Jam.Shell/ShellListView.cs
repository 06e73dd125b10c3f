// Stand-in for the Jam.Shell library: a list of a local folder's items (System.IO, no Windows
// shell). Double click opens a folder, items can be renamed and dragged out as files, and a drop
// raises BeforeShellDrop.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class ShellListView : ListView, IShellControl
    {
        private ItemIdList folder = ItemIdList.FromShellFolder(ShellFolder.Desktop);
        private ShellControlConnector shellControlConnector;
        private ViewState viewState = ViewState.Details;
        private int listing;

        public ShellListView()
        {
            AllowDrop = true;
            LabelEdit = true;
            View = View.Details;
            Columns.Add("Name", 250);
            Columns.Add("Size", 100, HorizontalAlignment.Right);
            Columns.Add("Modified", 150);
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
        /// The folder shown; the empty path is the computer (its drives).
        /// </summary>
        public string Path
        {
            get => folder.Path;
            set => Open(new ItemIdList(value));
        }

        public ViewState ViewState
        {
            get => viewState;
            set
            {
                viewState = value;
                View = value == ViewState.LargeIcon ? View.LargeIcon
                    : value == ViewState.List ? View.List
                    : value == ViewState.SmallIcon ? View.SmallIcon
                    : value == ViewState.Tiles ? View.Tile
                    : View.Details;
            }
        }

        /// <summary>
        /// Creates a folder in the shown folder, named name, or "name (2)" and so on when that is
        /// taken; with edit, its name is then edited in place.
        /// </summary>
        public void CreateDir(string name, bool edit)
        {
            if (folder.Path.Length == 0)
            {
                return;
            }

            string path = System.IO.Path.Combine(folder.Path, name);
            for (int i = 2; Directory.Exists(path) || File.Exists(path); i++)
            {
                path = System.IO.Path.Combine(folder.Path, $"{name} ({i})");
            }

            Directory.CreateDirectory(path);
            ListViewItem item = Items.Add(CreateItem(new ItemIdList(path)));
            SelectedItems.Clear();
            item.Selected = true;
            item.Focused = true;
            item.EnsureVisible();
            if (edit)
            {
                item.BeginEdit();
            }
        }

        public void GoUp()
        {
            ItemIdList parent = folder.Parent;
            if (parent != null)
            {
                Open(parent);
            }
        }

        void IShellControl.ShowFolder(ItemIdList value)
        {
            Display(value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ShellControlConnector = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Display(folder);
        }

        protected override void OnItemActivate(EventArgs e)
        {
            base.OnItemActivate(e);
            if (SelectedItems.Count > 0 && SelectedItems[0].Tag is ItemIdList item && item.IsFolder)
            {
                Open(item);
            }
        }

        protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            e.CancelEdit |= ((ItemIdList)Items[e.Item].Tag).ParentPath == null;
        }

        /// <summary>
        /// A new name renames the file or folder; a name that cannot be given keeps the old one.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            var item = (ItemIdList)Items[e.Item].Tag;
            if (e.CancelEdit || string.IsNullOrEmpty(e.Label) || e.Label == item.Name)
            {
                return;
            }

            string path = System.IO.Path.Combine(item.ParentPath, e.Label);
            try
            {
                if (item.IsFolder)
                {
                    Directory.Move(item.Path, path);
                }
                else
                {
                    File.Move(item.Path, path);
                }

                Items[e.Item].Tag = new ItemIdList(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                e.CancelEdit = true;
            }
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            string[] paths = SelectedItems.Cast<ListViewItem>().Select(item => ((ItemIdList)item.Tag).Path).Where(path => path.Length > 0).ToArray();
            if (paths.Length > 0)
            {
                DoDragDrop(new DataObject(DataFormats.FileDrop, paths), DragDropEffects.Copy);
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
            var item = GetItemAt(point.X, point.Y)?.Tag as ItemIdList;
            ShellTreeNode target = item != null && item.IsFolder ? new ShellTreeNode(item, item.Name, null, true) : null;
            BeforeShellDrop?.Invoke(this, new BeforeShellDropEventArgs(e.Data, target));
        }

        private static ListViewItem CreateItem(ItemIdList item)
        {
            bool isFolder = item.IsFolder;
            FileSystemInfo info = item.Path.Length == 0 ? null : isFolder ? (FileSystemInfo)new DirectoryInfo(item.Path) : new FileInfo(item.Path);
            bool exists = info?.Exists == true;
            var row = new ListViewItem(item.Name) { Tag = item };
            row.SubItems.Add(exists && !isFolder ? $"{(((FileInfo)info).Length + 1023) / 1024:N0} KB" : string.Empty);
            row.SubItems.Add(exists ? info.LastWriteTime.ToString("g") : string.Empty);
            return row;
        }

        private void Open(ItemIdList value)
        {
            Display(value);
            shellControlConnector?.ChangeFolder(this, value);
        }

        /// <summary>
        /// Lists the folder in the background; a listing that a newer one has replaced is dropped.
        /// </summary>
        private void Display(ItemIdList value)
        {
            folder = value;
            int number = ++listing;
            if (!IsHandleCreated)
            {
                return;
            }

            Items.Clear();
            WorkerThreadPool.Instance.Queue(cancel =>
            {
                ListViewItem[] items = value.GetChildren(true).Select(CreateItem).ToArray();
                if (cancel.IsCancellationRequested || !IsHandleCreated)
                {
                    return;
                }

                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        if (number == listing)
                        {
                            Items.AddRange(items);
                        }
                    }));
                }
                catch (InvalidOperationException)
                {
                    // The list was closed meanwhile.
                }
            });
        }
    }
}
