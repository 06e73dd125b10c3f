// Stand-in for the Jam.Shell library: a shell item named by its file-system path (no PIDL, no
// Windows shell). The empty path is the computer, whose items are the drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jam.Shell
{
    public enum ShellFolder
    {
        Desktop,
        MyComputer,
    }

    public class ItemIdList
    {
        private static readonly char[] Separators = { '\\', '/' };

        public ItemIdList(string path)
        {
            Path = path ?? string.Empty;
        }

        public string Path { get; }

        public string Name
        {
            get
            {
                if (Path.Length == 0)
                {
                    return Environment.MachineName;
                }

                string trimmed = Path.TrimEnd(Separators);
                string last = trimmed.Substring(trimmed.LastIndexOfAny(Separators) + 1);
                return last.Length > 0 && !last.EndsWith(":", StringComparison.Ordinal) ? last : Path;
            }
        }

        public bool IsFolder => Path.Length == 0 || Directory.Exists(Path);

        /// <summary>
        /// The path of the folder that holds the item; null for a drive or the computer.
        /// </summary>
        public string ParentPath
        {
            get
            {
                string trimmed = Path.TrimEnd(Separators);
                int last = trimmed.LastIndexOfAny(Separators);
                if (last < 0)
                {
                    return null;
                }

                string parent = trimmed.Substring(0, last);
                return parent.Length == 0 || parent.EndsWith(":", StringComparison.Ordinal) ? parent + trimmed[last] : parent;
            }
        }

        /// <summary>
        /// The item's folder; a drive's parent is the computer.
        /// </summary>
        public ItemIdList Parent => Path.Length == 0 ? null : new ItemIdList(ParentPath ?? string.Empty);

        public override string ToString()
        {
            return Path.Length == 0 ? Name : Path;
        }

        internal static ItemIdList FromShellFolder(ShellFolder folder)
        {
            return folder == ShellFolder.MyComputer
                ? new ItemIdList(string.Empty)
                : new ItemIdList(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        }

        /// <summary>
        /// The items of a folder, folders first, each group by name; hidden entries are left out.
        /// The computer holds the ready drives, and the desktop holds the computer first.
        /// </summary>
        internal List<ItemIdList> GetChildren(bool files)
        {
            var children = new List<ItemIdList>();
            try
            {
                if (Path.Length == 0)
                {
                    children.AddRange(DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(drive => new ItemIdList(drive.RootDirectory.FullName)));
                    return children;
                }

                if (string.Equals(Path, FromShellFolder(ShellFolder.Desktop).Path, StringComparison.OrdinalIgnoreCase))
                {
                    children.Add(FromShellFolder(ShellFolder.MyComputer));
                }

                var directory = new DirectoryInfo(Path);
                IEnumerable<FileSystemInfo> entries = files ? directory.EnumerateFileSystemInfos() : directory.EnumerateDirectories();
                children.AddRange(entries
                    .Where(entry => (entry.Attributes & FileAttributes.Hidden) == 0)
                    .OrderBy(entry => entry is FileInfo)
                    .ThenBy(entry => entry.Name, StringComparer.CurrentCultureIgnoreCase)
                    .Select(entry => new ItemIdList(entry.FullName)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                // An unreadable folder shows what could be read.
            }

            return children;
        }
    }
}
