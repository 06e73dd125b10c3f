using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Protocols;
using Xunit;

namespace Daldevel.Tests.Protocols
{
    public class FtpNodeTests
    {
        private static FtpNode Folder(string path, FtpNode parent, EventHandler<FtpNode.RenameEventArgs> onRename = null)
        {
            return new FtpNode(path.Substring(path.LastIndexOf('/') + 1), path, "", parent, null, onRename, true);
        }

        private static FtpNode File(string path, FtpNode parent)
        {
            return new FtpNode(path.Substring(path.LastIndexOf('/') + 1), path, parent, 10, "", null, null, true);
        }

        [Fact]
        public void AFolderPathEndsWithASlashAndAFilePathStaysAsItIs()
        {
            var root = new FtpNode("/", "/", null, true);

            Assert.Equal("/", root.FormattedFolderPath);
            Assert.Equal("/home/", Folder("/home", root).FormattedFolderPath);
            Assert.Equal("/home/notes.txt", File("/home/notes.txt", root).FormattedFolderPath);
        }

        [Fact]
        public void ARefreshKeepsTheNodesStillListedDropsTheOthersAndPutsFoldersFirstByName()
        {
            var root = new FtpNode("/", "/", null, true);
            root.RefreshChildren(new[] { File("/b.txt", root), Folder("/z", root), Folder("/a", root) });
            Assert.Equal(new[] { "/a", "/z", "/b.txt" }, root.Children.Select(node => node.Path));
            FtpNode a = root.Children[0];
            FtpNode z = root.Children[1];

            root.RefreshChildren(new[] { File("/c.txt", root), Folder("/a", root) });

            Assert.Equal(new[] { "/a", "/c.txt" }, root.Children.Select(node => node.Path));
            Assert.Same(a, root.Children[0]);
            Assert.Null(z.Parent);
        }

        [Fact]
        public void ANodeThatMovesInTheSortedListingIsMovedNotListedTwice()
        {
            var root = new FtpNode("/", "/", null, true);
            root.RefreshChildren(new[] { Folder("/x", root), File("/a.txt", root) });
            FtpNode x = root.Children[0];

            root.RefreshChildren(new[] { File("/x", root), File("/a.txt", root) });

            Assert.Equal(new[] { "/a.txt", "/x" }, root.Children.Select(node => node.Path));
            Assert.Same(x, root.Children[1]);
            Assert.True(x.Leaf);
        }

        [Fact]
        public void TheRootsNewFoldersAreListedAheadAndDeeperFoldersAreNot()
        {
            var listed = new List<string>();
            EventHandler onRefresh = (sender, e) => listed.Add(((FtpNode)sender).Path);
            var root = new FtpNode("/home/me", "/home/me", onRefresh, true);
            var docs = new FtpNode("docs", "/home/me/docs", "", root, onRefresh, null, true);

            root.RefreshChildren(new[] { docs, File("/home/me/a.txt", root) });
            docs.RefreshChildren(new[] { new FtpNode("old", "/home/me/docs/old", "", docs, onRefresh, null, true) });

            Assert.Equal(new[] { "/home/me/docs" }, listed);
        }

        [Fact]
        public void ARenameGoesThroughTheHandlerOnlyWithANewNameAndBelowTheRoot()
        {
            var asked = new List<string>();
            var root = new FtpNode("/", "/", null, true);
            var docs = Folder("/docs", root, (sender, e) => asked.Add(e.NewName));

            docs.Name = "papers";
            docs.Name = "";
            root.SetName("top", true);

            Assert.Equal(new[] { "papers" }, asked);
            Assert.Equal("papers", docs.Name);
            Assert.Equal("/", root.Name);
        }
    }
}
