/*
 * Models one entry of a cached remote directory tree as a shell tree node: a root, a folder or a
 * file, depending on which constructor builds it. A folder asks for a reload through the refresh
 * handler it received at construction. A listing passed to RefreshChildren(nodes) is merged into
 * Children by matching paths, with folders kept before files, and then OnChildrenRefresh is
 * raised. Assigning Name runs the rename handler before the stored name changes, whereas SetName
 * with rename false stores the name silently. Dispose tears down the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Daldevel.Launcher;
using Daldevel.Launcher.Managers;

using Jam.Shell;

namespace Daldevel.Protocols
{
	/// <summary>
	/// Tree node for remote directory cache in <see cref="FileBrowser"/>
	/// </summary>
	public class FtpNode : ShellTreeNode, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Root constructor: no parent, treated as a folder, and no rename handler is attached.
		/// CanRename is always false for it.
		/// </summary>
		public FtpNode(string name, string path, EventHandler onRefreshChildrenHandle, bool showFile)
			: base(new ItemIdList(path), name, null, true)
		{
			this.OnRefreshChildren += onRefreshChildrenHandle;
            this.OnChildrenRefresh?.Invoke(this, EventArgs.Empty);
			
			ShowRemoteFile = showFile;

			Path = path;
			SetName(name);
			this.Leaf   = false;
			this.Parent = null;
			this.IsRoot = true;
		}

		public FtpNode(string name,
					   string path,
					   string lastModified,
					   FtpNode parent,
					   EventHandler onRefreshChildrenHandle,
					   EventHandler<RenameEventArgs> onRenameHandle,
					   bool showFile)
			: base(new ItemIdList(path), name, parent, true)
		{
			this.OnRefreshChildren += onRefreshChildrenHandle;
            this.OnChildrenRefresh?.Invoke(this, EventArgs.Empty);
			this.OnRename += onRenameHandle;
			
			ShowRemoteFile = showFile;

			Path = path;
			SetName(name);
			this.Leaf         = false;
			this.Parent       = parent;
			this.IsRoot       = false;
			this.LastModified = lastModified;
		}

		/// <summary>
		/// File constructor: Leaf true makes IsFolder false, and Size is assigned afterwards, so
		/// the given byte count is kept.
		/// </summary>
		public FtpNode(string name, 
					   string path,
					   FtpNode parent,
					   long size, 
					   string lastModified, 
					   EventHandler onRefreshChildrenHandle,
					   EventHandler<RenameEventArgs> onRenameHandle,
					   bool showFile)
			: base(new ItemIdList(path), name, parent, false)
		{
			this.OnRefreshChildren += onRefreshChildrenHandle;
			this.OnChildrenRefresh?.Invoke(this, EventArgs.Empty);
			this.OnRename += onRenameHandle;
			
			ShowRemoteFile = showFile;

			Path              = path;
			SetName(name);
			this.Leaf         = true;
			this.Parent       = parent;
			this.Size         = size;
			this.LastModified = lastModified;
			this.IsRoot       = false;
		}

		#endregion

		public event EventHandler OnChildrenRefresh;
		public event EventHandler OnNameChanged;

		public List<FtpNode> Children = new List<FtpNode>();
		public readonly bool ShowRemoteFile;

		/// <summary>
		/// These handlers are fixed at construction and stay attached after Dispose, which clears
		/// only the two public events.
		/// </summary>
		private readonly EventHandler OnRefreshChildren;
		private readonly EventHandler<RenameEventArgs> OnRename;
		private bool canRename;
		private string name;

		/// <summary>
		/// True if the node children should be refreshed when the node is expanded.
		/// This property shoud be used to refresh the node children on an explicit user action,
		/// or leave the automatic expanding/refreshing behavior.
		/// </summary>
		public bool RefreshOnExpand { get; set; } = true;

		public bool CanRename
		{
			// The root can never be renamed, whatever value was assigned.
			get => canRename && !IsRoot;
            set => canRename = value;
        }

		public int ChildrenCount => Children.Count;

		public string FormattedFolderPath
		{
			get
			{
				if (Path is null)
				{
					return null;
				}

				// "/pub" becomes "/pub/", while "/pub/" and any file path are returned unchanged.
				return Leaf || Path.EndsWith("/", StringComparison.InvariantCulture) ? Path : $"{Path}/";
			}
		}

		public bool IsFolder { get; set; }

		public bool IsRoot { get; set; }

		public string LastModified { get; set; }

		public bool Leaf
		{
			get => !IsFolder;
            // Leaf has no storage of its own; it is the inverse of IsFolder. Marking a node as a
            // folder resets Size, so a 2048-byte file turned into a folder then reads Size 0.
            set
			{
				IsFolder = !value;

				if (IsFolder)
				{
					Size = 0;
				}
			}
		}

		public string Name
		{
			get => name;
			set
			{
				// Runs the guarded rename. OnNameChanged fires afterwards even when the rename was
				// refused or the handler threw.
				SetName(value, true);

                this.OnNameChanged?.Invoke(this, EventArgs.Empty);
            }
		}

		public FtpNode Parent { get; set; }

		public string Path { get; set; }

		public long Size { get; set; }

		public void Dispose()
		{
			// Disposal recurses depth-first through the whole subtree before the list is emptied.
			foreach (FtpNode node in Children)
			{
				node.Dispose();
			}

			Children.Clear();

			OnChildrenRefresh = null;
			OnNameChanged     = null;
		}

		public void RefreshChildren()
		{
			// Files have no children, so only folders forward the request to the handler.
			if (!Leaf)
			{
                this.OnRefreshChildren?.Invoke(this, EventArgs.Empty);
			}
		}

		public void RefreshChildren(FtpNode[] nodes)
		{
			FtpNode[] sortedNodes = SortNodes(nodes);

			if (Children.Count > 0)
			{
				// Iterating backwards keeps RemoveAt from shifting entries not yet visited. Path
				// comparison is ordinal and case-sensitive. Removed nodes have Parent cleared but
				// are not disposed.
				for (int i = Children.Count - 1; i >= 0; i--)
				{
                    FtpNode pathNode = Children[i];

					if (sortedNodes.FirstOrDefault(node => string.Equals(node.Path, pathNode.Path)) is null)
					{
						pathNode.Parent = null;
						Children.RemoveAt(Children.IndexOf(pathNode));
					}
				}
			}

			// Example: the children are [a, b], and the listing holds file b and folder c, sorted
			// as [c, b]. a was already removed. At i=0, c is new and is inserted; at i=1, b is
			// found and moved to index 1, giving [c, b].
			for (int i = 0; i < sortedNodes.Length; i++)
			{
				FtpNode node = sortedNodes[i];
				// Matching is by path: a surviving child is moved to the index of the sorted
				// listing and updated, otherwise the new node is inserted there.
				FtpNode child = Children.FirstOrDefault(existing => string.Equals(node.Path, existing.Path));
				if (child is not null)
				{
					// Indexes below i already hold placed nodes, so the match sits at i or later,
					// and removing it does not disturb them.
					Children.Remove(child);
					Children.Insert(i, child);
					// rename false updates the name from the listing without calling the rename
					// handler or raising OnNameChanged.
					child.SetName(node.Name, false);
					child.Leaf = node.Leaf;
					child.Size = node.Size;
					child.LastModified = node.LastModified;
				}
				else
				{
					if (!node.Leaf && IsRoot)
					{
						// if it's a folder, make sure child nodes are also updated
						// the root folder is always expanded by default, so it won't
						// trigger a refresh if we don't do it manually
						// files don't have children, so we don't need to refresh them
						node.RefreshChildren();
					}

					Children.Insert(i, node);
				}
			}

            // Raised once, after both the removal pass and the merge pass.
            this.OnChildrenRefresh?.Invoke(this, EventArgs.Empty);
		}

		public void SetName(string newName, bool rename = false)
		{
			if (!rename)
			{
				name = newName;
				return;
			}

			try
            {
				// A rename needs a non-root name, a non-empty new name and a parent; otherwise the
				// current name is stored again, so nothing changes.
				if (name != "/" && !string.IsNullOrEmpty(newName) && Parent != null)
				{
                    // The handler runs before the name is stored, so if it throws, the old name
                    // stays and the exception is logged.
                    this.OnRename?.Invoke(this, new RenameEventArgs(newName));
					SetName(newName);
				}
				else
				{
					SetName(name);
				}
			}
			catch (Exception ex)
            {
                LauncherApp.Current.Get<LogManager>().LogException(ex, true);
			}
		}

		#region Private methods

		private static FtpNode[] SortNodes(FtpNode[] nodes)
		{
			List<FtpNode> folders = new List<FtpNode>();
			List<FtpNode> files = new List<FtpNode>();

			foreach (FtpNode node in nodes)
			{
				if (node.IsFolder)
				{
					folders.Add(node);
				}
				else
				{
					files.Add(node);
				}
			}

			// Each group is ordered with the default culture-aware string comparison, folders
			// first and then files.
			files = files.OrderBy(a => a.Name).ToList();

			folders = folders.OrderBy(a => a.Name).ToList();

			List<FtpNode> sorted = new List<FtpNode>();
			sorted.AddRange(folders);
			sorted.AddRange(files);

			return sorted.ToArray();
		}

		#endregion

		#region Nested type: RenameEventArgs

		public class RenameEventArgs : EventArgs
		{
			public RenameEventArgs(string newName)
			{
				NewName = newName;
			}

			public string NewName { get; private set; }
		}

		#endregion
	}
}
