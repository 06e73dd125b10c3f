/*
 * Builds a managed snapshot of a finished SFTP transfer from a native transfer handle. The
 * constructor first reads the completion code, result type, resumable flag and tag. Then,
 * according to the type, it copies either directory-listing entries or each item's path, outcome
 * and directory flag into arrays. The handle is released at the end of construction unless the
 * transfer is resumable, so afterwards only the copied values should be relied on; properties
 * expose them, and GetList adapts the listing to the protocol-neutral interface.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A result of a SFTP operation.
    /// </summary>
    public class SftpResult : IDaldevelProtocolsResult
    {
        /// <summary>
        /// Read only for download, upload, move, copy, delete and rename results; it stays
        /// IntPtr.Zero for every other type.
        /// </summary>
        readonly IntPtr buffer;
        readonly ResultType commandType;
        readonly bool isResumable;
        readonly ListItem[] listItems;
        readonly CompletionCode result;
        readonly IntPtr transfer;
        readonly IntPtr transferId;
        /// <summary>
        /// Null for listing, empty and unrecognised results, one element for NewDir, one element
        /// per native item for the six transfer types.
        /// </summary>
        readonly TransferItem[] transferItems;

        /// <summary>
        /// A list item.
        /// </summary>
        public struct ListItem : IDaldevelProtocolsResultListItem
        {
            internal ListItem(SftpItem raw) : this()
            {
                Name = DaldevelProtocolsHelper.StringFromNativeUtf8(raw.FileName);
                Size = raw.FileSize;
                // A negative hour, minute or second is taken as an unknown time, so only the date
                // is kept, at midnight. The native month is zero-based, hence the + 1: Month 0
                // with Day 5 gives 5 January. Out-of-range fields make the DateTime constructor
                // throw ArgumentOutOfRangeException.
                if (raw.Hour < 0 || raw.Min < 0 || raw.Sec < 0)
                {
                    LastModified = new DateTime((int)raw.Year, raw.Month + 1, (int)raw.Day);
                }
                else
                {
                    LastModified = new DateTime((int)raw.Year, raw.Month + 1, (int)raw.Day, (int)raw.Hour, (int)raw.Min, (int)raw.Sec);
                }
                IsDirectory = raw.IsDirectory != 0;
            }

            /// <summary>
            /// Gets whether the list item is a directory.
            /// </summary>
            public bool IsDirectory { get; private set; }

            /// <summary>
            /// Gets the last modification of the list item.
            /// </summary>
            public DateTime LastModified { get; private set; }

            /// <summary>
            /// Gets the name of the list item.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the size of the list item.
            /// </summary>
            public long Size { get; private set; }
        }

        /// <summary>
        /// A transfer item.
        /// </summary>
        public class TransferItem : BaseTransferItem
        {
        }

        /// <summary>
        /// A zero handle yields a FAIL result of type Empty without calling native code; both item
        /// arrays then stay null and Buffer stays zero.
        /// </summary>
        internal SftpResult(IntPtr transfer, ISftpNative native)
        {
            this.transfer = transfer;
            if (transfer == IntPtr.Zero)
            {
                result = CompletionCode.FAIL;
                commandType = ResultType.Empty;
                isResumable = false;
                transferId = IntPtr.Zero;
                return;
            }
            // The header fields are read before the switch because every branch depends on
            // commandType and the handle may be released at the end.
            result = (CompletionCode)TransferNativeAPI.GetTransferResult(transfer);
            commandType = (ResultType)TransferNativeAPI.GetTransferType(transfer);
            isResumable = TransferNativeAPI.IsTransferResumable(transfer) != 0;
            transferId = TransferNativeAPI.GetTransferTag(transfer);

            switch (commandType)
            {
                case ResultType.List:
                    {
                        uint itemCount = native.GetListItemCount(this.transfer);
                        listItems = new ListItem[itemCount];
                        for (uint i = 0; i < itemCount; i++)
                        {
                            // Each entry pointer is copied into a managed SftpItem before the next
                            // index is read.
                            SftpItem rawItem = (SftpItem)Marshal.PtrToStructure(native.GetListItem(this.transfer, i), typeof(SftpItem));
                            listItems[i] = new ListItem(rawItem);
                        }
                    }
                    break;

                case ResultType.NewDir:
                    {
                        // A new-directory result carries exactly one item, whose result is the
                        // overall transfer result; since this branch runs only for NewDir, the
                        // Rename comparison below is true and IsDirectory is set.
                        transferItems = new TransferItem[1];
                        TransferItem info = new TransferItem();
                        IntPtr nativeItem = TransferNativeAPI.GetTransferItemPath(this.transfer);
                        info.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(nativeItem);
                        info.Result = (CompletionCode)TransferNativeAPI.GetTransferResult(this.transfer);
                        info.IsDirectory = commandType != ResultType.Rename;
                        transferItems[0] = info;
                    }
                    break;

                case ResultType.Download:
                case ResultType.Upload:
                case ResultType.Move:
                case ResultType.Copy:
                case ResultType.Delete:
                case ResultType.Rename:
                    {
                        buffer = TransferNativeAPI.GetTransferBuffer(this.transfer);
                        uint itemCount = TransferNativeAPI.GetTransferItemCount(this.transfer);
                        transferItems = new TransferItem[itemCount];
                        // Items are read through a cursor: SeekFirstTransferItem positions it, the
                        // path, result and type calls read the current item, and
                        // SeekNextTransferItem advances, so these calls must stay in this order. A
                        // nonzero item type marks a directory.
                        TransferNativeAPI.SeekFirstTransferItem(this.transfer);
                        for (uint i = 0; i < itemCount; i++)
                        {
                            TransferItem info = new TransferItem();
                            IntPtr nativeItem = TransferNativeAPI.GetTransferItemPath(this.transfer);
                            info.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(nativeItem);
                            info.Result = (CompletionCode)TransferNativeAPI.GetTransferItemResult(this.transfer);
                            info.IsDirectory = TransferNativeAPI.GetTransferItemType(this.transfer) != 0;
                            transferItems[i] = info;
                            TransferNativeAPI.SeekNextTransferItem(this.transfer);
                        }
                    }
                    break;

                default:
                    // An unrecognised native type is reported as Empty, leaving both arrays null.
                    commandType = ResultType.Empty;
                    break;
            }

            // Only non-resumable transfers are released here, after every value has been copied
            // out; a resumable handle is left unreleased.
            if (!isResumable)
            {
                TransferNativeAPI.ReleaseTransfer(transfer);
            }
        }

        internal IntPtr Buffer => this.buffer;

        /// <summary>
        /// Gets the command type.
        /// </summary>
        public ResultType CommandType => commandType;

        /// <summary>
        /// Gets the details.
        /// </summary>
        public BaseTransferItem[] Details => transferItems;

        /// <summary>
        /// Gets the command type.
        /// </summary>
        public ResultType DaldevelProtocolsCommandType => this.commandType;

        /// <summary>
        /// Gets the ID.
        /// </summary>
        public IntPtr Id => this.transferId;

        /// <summary>
        /// Gets whether this transfer is resumeable.
        /// </summary>
        public bool IsResumable => isResumable;

        /// <summary>
        /// Gets the list.
        /// </summary>
        public ListItem[] List => listItems;

        /// <summary>
        /// Gets the result.
        /// </summary>
        public CompletionCode Result => result;


        /// <summary>
        /// Gets the list.
        /// </summary>
        public IDaldevelProtocolsResultListItem[] GetList()
        {
            // OfType boxes each ListItem struct as the interface; when List is null, as for every
            // non-listing result, an empty array is returned instead.
            return List?.OfType<IDaldevelProtocolsResultListItem>().ToArray() ?? new IDaldevelProtocolsResultListItem[0];
        }
    }
}
