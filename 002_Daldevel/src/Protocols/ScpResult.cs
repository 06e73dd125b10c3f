/*
 * Builds a read-only snapshot of a finished SCP transfer from a native transfer handle. The
 * constructor first reads the shared values through TransferNativeAPI. Then, by the transfer's
 * type, it fills one of three things: the directory listing (through IScpNative), the command
 * reply, or the per-item outcomes. All native reading happens in the constructor, and the handle
 * is released at its end unless the transfer is resumable. After that, the properties only return
 * stored values and never touch native memory.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A result of a SCP operation, read like SftpResult; a command run by ScpClient.Execute
    /// also keeps the server's reply.
    /// </summary>
    public class ScpResult : IDaldevelProtocolsResult
    {
        /// <summary>
        /// Decides which one of listItems, reply and transferItems is filled; the other two stay
        /// null. It is forced to Empty for a zero handle or a type with no case below.
        /// </summary>
        readonly ResultType commandType;
        readonly bool isResumable;
        readonly ListItem[] listItems;
        readonly string reply;
        readonly CompletionCode result;
        readonly IntPtr transferId;
        readonly TransferItem[] transferItems;

        /// <summary>
        /// A list item, copied out of the native ScpItem record.
        /// </summary>
        public struct ListItem : IDaldevelProtocolsResultListItem
        {
            /// <summary>
            /// Copies one native record into managed values. The DateTime constructor throws
            /// ArgumentOutOfRangeException if the record's fields are out of range. For example,
            /// raw.Month 0 becomes month 1 and 11 becomes 12, while 12 would throw.
            /// </summary>
            internal ListItem(ScpItem raw) : this()
            {
                Name = DaldevelProtocolsHelper.StringFromNativeUtf8(raw.FileName);
                Size = raw.FileSize;
                // Month is zero-based and a negative time field means the server sent only a date.
                if (raw.Hour < 0 || raw.Min < 0 || raw.Sec < 0)
                {
                    // One negative field is enough to drop all three, so the time of day becomes
                    // midnight.
                    LastModified = new DateTime(raw.Year, raw.Month + 1, raw.Day);
                }
                else
                {
                    LastModified = new DateTime(raw.Year, raw.Month + 1, raw.Day, raw.Hour, raw.Min, raw.Sec);
                }
                IsDirectory = raw.IsDirectory != 0;
            }

            public bool IsDirectory { get; private set; }

            public DateTime LastModified { get; private set; }

            public string Name { get; private set; }

            public long Size { get; private set; }
        }

        public class TransferItem : BaseTransferItem
        {
        }

        internal ScpResult(IntPtr transfer, IScpNative native)
        {
            // Nothing native is read or released on this path. The list, reply and item fields
            // stay null, Id stays IntPtr.Zero and IsResumable stays false.
            if (transfer == IntPtr.Zero)
            {
                result = CompletionCode.FAIL;
                commandType = ResultType.Empty;
                return;
            }
            result = (CompletionCode)TransferNativeAPI.GetTransferResult(transfer);
            commandType = (ResultType)TransferNativeAPI.GetTransferType(transfer);
            isResumable = TransferNativeAPI.IsTransferResumable(transfer) != 0;
            transferId = TransferNativeAPI.GetTransferTag(transfer);

            switch (commandType)
            {
                case ResultType.List:
                    // The count is asked from native code once. Marshal.PtrToStructure copies each
                    // record, so the items stay valid after the handle is released below.
                    listItems = new ListItem[native.GetListItemCount(transfer)];
                    for (uint i = 0; i < listItems.Length; i++)
                    {
                        listItems[i] = new ListItem((ScpItem)Marshal.PtrToStructure(native.GetListItem(transfer, i), typeof(ScpItem)));
                    }
                    break;

                case ResultType.Command:
                    reply = DaldevelProtocolsHelper.StringFromNativeUtf8(native.GetReply(transfer));
                    break;

                case ResultType.NewDir:
                    // Yields a single item, and its outcome is the overall transfer result, since
                    // no per-item result is read for this type.
                    transferItems = new[]
                    {
                        new TransferItem
                        {
                            Name = DaldevelProtocolsHelper.StringFromNativeUtf8(TransferNativeAPI.GetTransferItemPath(transfer)),
                            Result = result,
                            IsDirectory = true
                        }
                    };
                    break;

                case ResultType.Download:
                case ResultType.Upload:
                case ResultType.Move:
                case ResultType.Copy:
                case ResultType.Delete:
                case ResultType.Rename:
                    // The handle keeps a cursor over its items. SeekFirst rewinds it, and the
                    // path, result and type calls read the item under it. SeekNext advances only
                    // after all three reads, so with 3 items the loop reads items 0, 1 and 2 in
                    // order.
                    transferItems = new TransferItem[TransferNativeAPI.GetTransferItemCount(transfer)];
                    TransferNativeAPI.SeekFirstTransferItem(transfer);
                    for (int i = 0; i < transferItems.Length; i++)
                    {
                        transferItems[i] = new TransferItem
                        {
                            Name = DaldevelProtocolsHelper.StringFromNativeUtf8(TransferNativeAPI.GetTransferItemPath(transfer)),
                            Result = (CompletionCode)TransferNativeAPI.GetTransferItemResult(transfer),
                            IsDirectory = TransferNativeAPI.GetTransferItemType(transfer) != 0
                        };
                        TransferNativeAPI.SeekNextTransferItem(transfer);
                    }
                    break;

                default:
                    // An unknown native type is folded into Empty, which leaves every collection
                    // null.
                    commandType = ResultType.Empty;
                    break;
            }

            // Resumable transfers stay open so Resume can be called with Id later.
            if (!isResumable)
            {
                // Comes after every native read above; this object does not touch the handle
                // again.
                TransferNativeAPI.ReleaseTransfer(transfer);
            }
        }

        /// <summary>
        /// Exposes the TransferItem[] as BaseTransferItem[] through array covariance. Storing
        /// another BaseTransferItem subtype into it throws ArrayTypeMismatchException. It is null
        /// unless the type was NewDir or one of the six transfer types.
        /// </summary>
        public BaseTransferItem[] Details => transferItems;

        public ResultType DaldevelProtocolsCommandType => commandType;

        public IntPtr Id => transferId;

        public bool IsResumable => isResumable;

        public ListItem[] List => listItems;

        /// <summary>
        /// The server's reply to a command run by ScpClient.Execute; null for other results.
        /// </summary>
        public string Reply => reply;

        public CompletionCode Result => result;

        public IDaldevelProtocolsResultListItem[] GetList()
        {
            // Boxes each ListItem struct into the interface. When there is no listing, such as for
            // a command or a zero handle, it returns an empty array rather than null.
            return List?.OfType<IDaldevelProtocolsResultListItem>().ToArray() ?? new IDaldevelProtocolsResultListItem[0];
        }
    }
}
