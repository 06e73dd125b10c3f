// Stand-in for the Jam.Shell library: keeps the connected shell controls on the same folder.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jam.Shell
{
    public enum ViewState
    {
        Details,
        LargeIcon,
        List,
        SmallIcon,
        Tiles,
    }

    /// <summary>
    /// A drop on a shell control, raised before the control acts on it. Target is the folder under
    /// the drop point, null when there is none.
    /// </summary>
    public class BeforeShellDropEventArgs : EventArgs
    {
        public BeforeShellDropEventArgs(IDataObject dataObject, ShellTreeNode target)
        {
            DataObject = dataObject;
            Target = target;
        }

        public IDataObject DataObject { get; }

        public ShellTreeNode Target { get; }
    }

    internal interface IShellControl
    {
        /// <summary>
        /// Shows a folder without telling the connector.
        /// </summary>
        void ShowFolder(ItemIdList folder);
    }

    /// <summary>
    /// When a connected control opens a folder, the others show it and FolderChanged is raised;
    /// when the tree selects a file, the others show its folder and FileChanged is raised. A
    /// connector that is not Enabled does neither.
    /// </summary>
    public class ShellControlConnector : IDisposable
    {
        private readonly List<IShellControl> controls = new List<IShellControl>();

        public bool Enabled { get; set; }

        public event EventHandler FolderChanged;

        public event EventHandler FileChanged;

        public void Dispose()
        {
            controls.Clear();
            FolderChanged = null;
            FileChanged = null;
        }

        internal void Add(IShellControl control)
        {
            controls.Add(control);
        }

        internal void Remove(IShellControl control)
        {
            controls.Remove(control);
        }

        internal void ChangeFolder(IShellControl source, ItemIdList folder)
        {
            if (Enabled)
            {
                ShowFolder(source, folder);
                FolderChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void ChangeFile(IShellControl source, ItemIdList file)
        {
            if (Enabled)
            {
                ShowFolder(source, file.Parent);
                FileChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ShowFolder(IShellControl source, ItemIdList folder)
        {
            foreach (IShellControl control in controls.ToArray())
            {
                if (control != source && folder != null)
                {
                    control.ShowFolder(folder);
                }
            }
        }
    }
}
