using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Allows to encapsulate details of a command.
    /// </summary>
    public class ProtocolsCommandDetails
    {
        /// <summary>
        /// It should never be saved, because the user can toggle its preference.
        /// </summary>
        public bool Download { get; private set; }

        public enum CommandType
        {
            None,
            List,
            NewFolder,
            Rename,
            Delete,
            ChangeRoot
        }

        /// <summary>
        /// Shorthand for a ChangeRoot command whose target is the new root path, carrying no
        /// sources, no node and no download flag.
        /// </summary>
        public ProtocolsCommandDetails(string rootPath)
            : this(CommandType.ChangeRoot, rootPath, null, false)
        {
        }

        /// <summary>
        /// Chains to the general constructor first, so Node is set after the command fields; Nodes
        /// stays null.
        /// </summary>
        public ProtocolsCommandDetails(FtpNode node, CommandType nextCommand, string target = null, string[] sources = null, bool download = false)
            : this(nextCommand, target, sources, download)
        {
            Node = node;
        }

        /// <summary>
        /// Multi-selection form of the constructor; Node stays null, so consumers must check which
        /// of Node or Nodes is set.
        /// </summary>
        public ProtocolsCommandDetails(FtpNode[] nodes, CommandType nextCommand, string target = null, string[] sources = null, bool download = false)
            : this(nextCommand, target, sources, download)
        {
            Nodes = nodes;
        }

        public ProtocolsCommandDetails(CommandType nextCommand, string target, string[] sources, bool download)
        {
            NextCommand = nextCommand;
            Target = target;
            Sources = sources;
            Download = download;
        }

        /// <summary>
        /// Command to execute on the daemon once the FTPTreeList is refreshed
        /// </summary>
        public CommandType NextCommand { get; private set; }

        /// <summary>
        /// Source node to issue remote or local command on  
        /// </summary>
        public FtpNode Node { get; set; }

        /// <summary>
        /// Source of nodes to issue remote or local command on  
        /// </summary>
        public FtpNode[] Nodes { get; private set; }

        /// <summary>
        /// Sources paths to be affected by command execution.
        /// </summary>
        public string[] Sources { get; private set; }

        /// <summary>
        /// Target local or remote path on which to perform command execution.
        /// </summary>
        public string Target { get; private set; }
    }

    public class Transfer
    {
        public bool IsPaused { get; set; }
        public bool Completed { get; set; }
        public CompletionStatus completionStatus;

        /// <summary>
        /// Size and Percentage start at zero; they and Progress are filled in later as progress
        /// reports arrive, keyed by the native transfer handle.
        /// </summary>
        public Transfer(nint transferId, string localPath, string remotePath, string filename, bool download)
        {
            Id = transferId;
            LocalPath = localPath;
            RemotePath = remotePath;
            Download = download;
            Size = 0;
            Percentage = 0;
            Filename = filename;
        }

        public bool Download { get; }
        public string Filename { get; }
        public nint Id { get; }
        public string LocalPath { get; }
        public int Percentage { get; set; }
        /// <summary>
        /// Progress as absolute number of bytes
        /// </summary>
        public ulong Progress { get; set; }
        public string RemotePath { get; }
        /// <summary>
        /// Size in absolute number of bytes
        /// </summary>
        public ulong Size { get; set; }
    }


    public class TransferProgress
    {
        public readonly ulong Progress;
        public readonly ulong Size;
        public readonly nint TransferId;
        public readonly CompletionStatus Status;

        /// <summary>
        /// Immutable snapshot of one progress report; the status defaults to InProgress, so only
        /// final reports need to pass a status.
        /// </summary>
        public TransferProgress(nint transferId, ulong progress, ulong size, CompletionStatus status = CompletionStatus.InProgress)
        {
            TransferId = transferId;
            Progress = progress;
            Size = size;
            Status = status;
        }
    }
}
