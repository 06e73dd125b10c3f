// Stand-in for the Jam.Shell library: WPF hosts of the shell controls, for the FTP view's XAML
// (xmlns:shell="clr-namespace:Jam.Shell;assembly=Jam.Shell"). Dispose() comes from the host.
using System.Windows.Forms.Integration;

namespace Jam.Shell
{
    public class ShellComboBoxHost : WindowsFormsHost
    {
        public ShellComboBoxHost()
        {
            Child = Control;
        }

        public ShellComboBox Control { get; } = new ShellComboBox();

        public ShellControlConnector ShellControlConnector
        {
            get => Control.ShellControlConnector;
            set => Control.ShellControlConnector = value;
        }
    }

    public class ShellTreeViewHost : WindowsFormsHost
    {
        public ShellTreeViewHost()
        {
            Child = Control;
        }

        public ShellTreeView Control { get; } = new ShellTreeView();

        public ShellControlConnector ShellControlConnector
        {
            get => Control.ShellControlConnector;
            set => Control.ShellControlConnector = value;
        }

        public bool ShowFiles
        {
            get => Control.ShowFiles;
            set => Control.ShowFiles = value;
        }

        public ShellFolder RootedAt
        {
            get => Control.RootedAt;
            set => Control.RootedAt = value;
        }

        public ShellFolder SpecialFolder
        {
            get => Control.SpecialFolder;
            set => Control.SpecialFolder = value;
        }

        public ShellTreeNode SelectedNode => Control.SelectedNode?.Tag as ShellTreeNode;

        public ItemIdList SelectedItemIdList => SelectedNode?.AbsoluteItemIdList;
    }

    public class ShellListViewHost : WindowsFormsHost
    {
        public ShellListViewHost()
        {
            Child = Control;
        }

        public ShellListView Control { get; } = new ShellListView();

        public ShellControlConnector ShellControlConnector
        {
            get => Control.ShellControlConnector;
            set => Control.ShellControlConnector = value;
        }
    }
}
