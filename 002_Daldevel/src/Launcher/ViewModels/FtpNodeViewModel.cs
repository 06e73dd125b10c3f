using System;
using System.Collections.ObjectModel;
using System.Linq;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.Sessions.FTP;
using Daldevel.Launcher.Wpf;
using Daldevel.Protocols;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// A row of the remote grids: a remote file or folder and, for a folder, the rows of its
    /// listing. The rows follow the node's children each time its listing is refreshed (on the UI
    /// thread, where the session merges listings); a row kept across refreshes keeps its object.
    /// </summary>
    public class FtpNodeViewModel : ObservableObject, IDisposable
    {
        private readonly BaseFtpSession session;

        public FtpNodeViewModel(FtpNode node, BaseFtpSession session)
        {
            FtpNode = node;
            this.session = session;
            FtpNode.OnChildrenRefresh += FtpNodeOnChildrenRefresh;
            FtpNode.OnNameChanged += FtpNodeOnNameChanged;
            FtpNodeOnChildrenRefresh(FtpNode, EventArgs.Empty);
        }

        public FtpNode FtpNode { get; }

        public ObservableCollection<FtpNodeViewModel> Children { get; } = new ObservableCollection<FtpNodeViewModel>();

        /// <summary>
        /// Setting it renames the remote item (through the node's rename handler).
        /// </summary>
        public string Name
        {
            get => FtpNode.Name;
            set => FtpNode.Name = value;
        }

        public string Size => FtpNode.IsFolder ? string.Empty : FileHelper.GetFileSizeDisplay(FtpNode.Size);

        public string LastModified => FtpNode.LastModified;

        /// <summary>
        /// Folders are always shown in the tree; files only when the session shows remote files.
        /// </summary>
        public bool IsFileVisible => FtpNode.IsFolder || FtpNode.ShowRemoteFile;

        public void Dispose()
        {
            FtpNode.OnChildrenRefresh -= FtpNodeOnChildrenRefresh;
            FtpNode.OnNameChanged -= FtpNodeOnNameChanged;
            foreach (FtpNodeViewModel child in Children)
            {
                child.Dispose();
            }

            Children.Clear();
        }

        private void FtpNodeOnNameChanged(object sender, EventArgs e)
        {
            InvokePropertyChanged(nameof(Name));
        }

        private void FtpNodeOnChildrenRefresh(object sender, EventArgs e)
        {
            FtpNode[] nodes = FtpNode.Children.ToArray();
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (!nodes.Contains(Children[i].FtpNode))
                {
                    Children[i].Dispose();
                    Children.RemoveAt(i);
                }
            }

            for (int i = 0; i < nodes.Length; i++)
            {
                FtpNodeViewModel child = Children.FirstOrDefault(row => row.FtpNode == nodes[i]);
                if (child == null)
                {
                    Children.Insert(i, new FtpNodeViewModel(nodes[i], session));
                    continue;
                }

                Children.Move(Children.IndexOf(child), i);
                // Size, date and kind of a kept node are updated in place by the merge.
                child.InvokePropertyChanged(string.Empty);
            }
        }
    }
}
