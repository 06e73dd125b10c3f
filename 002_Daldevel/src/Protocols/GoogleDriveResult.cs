/*
 * Turns a finished native transfer into a managed snapshot. The constructor reads the status,
 * operation type, resumability and tag from the transfer. It then copies either the listing
 * entries or the per-item outcomes into arrays, choosing between them by operation type. Once that
 * copy is done, a non-resumable transfer is released. ListItem converts one marshaled
 * GoogleDriveNativeAPI.Item, and GetList exposes the listing through the shared result interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    public class GoogleDriveResult : IDaldevelProtocolsResult
    {
        readonly IntPtr buffer = IntPtr.Zero;
        readonly ResultType commandType;
        readonly bool isResumable;
        readonly ListItem[] listItems;
        readonly CompletionCode result;
        readonly IntPtr transfer;
        readonly IntPtr transferId;
        readonly BaseTransferItem[] transferItems;
        /// <summary>
        /// Only one of listItems and transferItems is filled, depending on the operation type. The
        /// other stays null, so List or Details can be null for a given result.
        /// </summary>
        internal GoogleDriveResult(IntPtr transfer)
        {
            this.transfer = transfer;

            // A zero transfer pointer means the operation never produced a transfer. It becomes a
            // FAIL result of type Empty with both arrays null and nothing to release.
            if (transfer == IntPtr.Zero)
            {
                result = CompletionCode.FAIL;
                commandType = ResultType.Empty;
                isResumable = false;
                transferId = IntPtr.Zero;

                return;
            }

            result = (CompletionCode)TransferNativeAPI.GetTransferResult(transfer);
            commandType = (ResultType)TransferNativeAPI.GetTransferType(transfer);
            isResumable = (TransferNativeAPI.IsTransferResumable(transfer) != 0);
            transferId = TransferNativeAPI.GetTransferTag(transfer);

            switch (commandType)
            {
                case ResultType.List:
                {
                    // Entries are indexed from 0. A count of 3 marshals items 0, 1 and 2, and an
                    // empty listing gives a zero-length array rather than null.
                    uint itemCount = GoogleDriveNativeAPI.GetListItemCount(this.transfer);
                    listItems = new ListItem[itemCount];

                    for (uint i = 0; i < itemCount; i++)
                    {
                        GoogleDriveNativeAPI.Item item = (GoogleDriveNativeAPI.Item)Marshal.PtrToStructure(GoogleDriveNativeAPI.GetListItem(this.transfer, i), typeof(GoogleDriveNativeAPI.Item));
                        listItems[i] = new ListItem(item);
                    }
                    break;
                }

            // These operations yield a single entry built from the transfer's own path. It carries
            // the overall transfer result and is always flagged as a directory.
            case ResultType.NewDir:
            case ResultType.EmptyTrash:
                {
                    transferItems = new TransferItem[1];
                    TransferItem transferItem = new TransferItem();
                    IntPtr itemPath = TransferNativeAPI.GetTransferItemPath(this.transfer);
                    transferItem.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(itemPath);
                    transferItem.Result = (CompletionCode)TransferNativeAPI.GetTransferResult(this.transfer);
                    transferItem.IsDirectory = true;
                    transferItems[0] = transferItem;
                    break;
                }
            case ResultType.Rename:
            case ResultType.Delete:
            case ResultType.Download:
            case ResultType.Upload:
            case ResultType.Move:
            case ResultType.Copy:
                {
                    // Only these operation types record the transfer buffer; for every other type
                    // Buffer stays IntPtr.Zero.
                    this.buffer = TransferNativeAPI.GetTransferBuffer(this.transfer);

                    uint itemCount = TransferNativeAPI.GetTransferItemCount(this.transfer);
                    transferItems = new TransferItem[itemCount];
                    // The transfer exposes its items through a cursor. It is rewound first, then
                    // each pass reads the current item and advances, so the array keeps the native
                    // order. Without the rewind, reading would start wherever the cursor was left.
                    TransferNativeAPI.SeekFirstTransferItem(this.transfer);

                    for (int i = 0; i < itemCount; i++)
                    {
                        TransferItem transferItem = new TransferItem();
                        IntPtr itemPath = TransferNativeAPI.GetTransferItemPath(this.transfer);
                        transferItem.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(itemPath);
                        transferItem.Result = (CompletionCode)TransferNativeAPI.GetTransferItemResult(this.transfer);
                        // Any nonzero item type counts as a directory.
                        transferItem.IsDirectory = (TransferNativeAPI.GetTransferItemType(this.transfer) != 0);
                        transferItems[i] = transferItem;
                        TransferNativeAPI.SeekNextTransferItem(this.transfer);
                    }
                    break;
                }
            // An unrecognised type is reported as Empty, with both arrays left null.
            default:
                commandType = ResultType.Empty;
                break;
            }

            // The native transfer is released only once every value above has been copied out. A
            // resumable transfer is kept alive so that its Id still refers to a live native
            // object.
            if (!isResumable)
            {
                TransferNativeAPI.ReleaseTransfer(transfer);
            }
        }

        public ResultType CommandType => (commandType);

        public BaseTransferItem[] Details => (transferItems);

        public ResultType DaldevelProtocolsCommandType => (commandType);

        public IntPtr Id => (transferId);

        public bool IsResumable => (isResumable);

        public ListItem[] List => (listItems);

        public CompletionCode Result => (result);

        internal IntPtr Buffer => (buffer);

        /// <summary>
        /// Adapts the listing to the interface type. A result with no listing, such as an Empty or
        /// Delete result, returns an empty array instead of null.
        /// </summary>
        public IDaldevelProtocolsResultListItem[] GetList()
        {
            ListItem[] list = List;
            if (list != null)
            {
                return list.OfType<IDaldevelProtocolsResultListItem>().ToArray();
            }

            return new IDaldevelProtocolsResultListItem[0];
        }

        public struct ListItem : IDaldevelProtocolsResultListItem
        {
            internal ListItem(GoogleDriveNativeAPI.Item raw)
            {
                // Assigning default first gives every field a definite value. This is what allows
                // the auto-property setters below to be called inside a struct constructor.
                this = default;

                if (raw.ID != IntPtr.Zero)
                {
                    FileId = DaldevelProtocolsHelper.StringFromNativeUtf8(raw.ID);
                }
                else
                {
                    FileId = string.Empty;
                }

                if (raw.Name != IntPtr.Zero)
                {
                    FileName = DaldevelProtocolsHelper.StringFromNativeUtf8(raw.Name);
                }
                else
                {
                    FileName = string.Empty;
                }

                if (raw.MimeType != IntPtr.Zero)
                {
                    FileMimeType = DaldevelProtocolsHelper.StringFromNativeUtf8(raw.MimeType);
                }
                else
                {
                    FileMimeType = string.Empty;
                }

                FileSize = raw.FileSize;

                if (raw.LastModified != IntPtr.Zero)
                {
                    // The timestamp is read as ANSI text and must follow the "r" pattern, the
                    // culture-independent RFC1123 layout. A missing or unparsable value becomes
                    // DateTime.MinValue, so MinValue here means "no usable time".
                    string stringTime = Marshal.PtrToStringAnsi(raw.LastModified);
                    try
                    {
                        LastModified = DateTime.ParseExact(stringTime, "r", null);
                    }
                    catch (FormatException)
                    {
                        LastModified = DateTime.MinValue;
                    }
                }
                else
                {
                    LastModified = DateTime.MinValue;
                }
                IsDirectory = (raw.IsDirectory != 0);
            }

            public string FileId { get; private set; }

            public string FileMimeType { get; private set; }

            public string FileName { get; private set; }

            public long FileSize { get; private set; }

            /// <summary>
            /// Id, MimeType, Name and Size are aliases required by
            /// IDaldevelProtocolsResultListItem. They return the File-prefixed properties
            /// unchanged.
            /// </summary>
            public string Id => (FileId);

            public bool IsDirectory { get; private set; }

            public DateTime LastModified { get; private set; }

            public string MimeType => (FileMimeType);

            public string Name => (FileName);

            public long Size => (FileSize);
        }

        public class TransferItem : BaseTransferItem
        {
        }
    }
}
