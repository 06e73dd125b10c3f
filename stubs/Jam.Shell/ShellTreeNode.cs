// Stand-in for the Jam.Shell library: a node of a shell tree, an item with its name and parent.
namespace Jam.Shell
{
    public class ShellTreeNode
    {
        public ShellTreeNode(ItemIdList itemIdList, string name, ShellTreeNode parent, bool isFolder)
        {
            AbsoluteItemIdList = itemIdList;
            Name = name;
            Parent = parent;
            IsFolder = isFolder;
        }

        public ItemIdList AbsoluteItemIdList { get; }

        public string Name { get; }

        public ShellTreeNode Parent { get; }

        public bool IsFolder { get; }

        /// <summary>
        /// The item's full path.
        /// </summary>
        public string FullPath => AbsoluteItemIdList.Path;
    }
}
