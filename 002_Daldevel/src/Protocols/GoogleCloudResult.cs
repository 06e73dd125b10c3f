/*
 * Copies everything a finished Google Cloud transfer reports into readonly fields in one
 * constructor pass, then releases the native transfer unless it can be resumed. The transfer's
 * type decides what is read. Listings become GoogleDriveResult.ListItem values, file operations
 * give a TransferItem per item, and NewDir gives a single item. A zero handle yields a FAIL result
 * of type Empty with no details, and unknown types also end as Empty.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A result of a Google Cloud Storage operation, read like GoogleDriveResult. The native
    /// listing record is the Drive one (id, name, MIME type, RFC 1123 time, size), so listed
    /// items are GoogleDriveResult.ListItem values.
    /// </summary>
    public class GoogleCloudResult : IDaldevelProtocolsResult
    {
        readonly IntPtr buffer;
        readonly ResultType commandType;
        readonly bool isResumable;
        readonly GoogleDriveResult.ListItem[] listItems;
        readonly CompletionCode result;
        readonly IntPtr transferId;
        readonly TransferItem[] transferItems;

        public class TransferItem : BaseTransferItem
        {
        }

        internal GoogleCloudResult(IntPtr transfer)
        {
            if (transfer == IntPtr.Zero)
            {
                result = CompletionCode.FAIL;
                commandType = ResultType.Empty;
                return;
            }
            // The result and type are native integers cast straight to the enums. Id later exposes
            // the transfer's tag, not the handle.
            result = (CompletionCode)TransferNativeAPI.GetTransferResult(transfer);
            commandType = (ResultType)TransferNativeAPI.GetTransferType(transfer);
            isResumable = TransferNativeAPI.IsTransferResumable(transfer) != 0;
            transferId = TransferNativeAPI.GetTransferTag(transfer);

            switch (commandType)
            {
                case ResultType.List:
                    listItems = new GoogleDriveResult.ListItem[GoogleCloudNativeAPI.GetListItemCount(transfer)];
                    for (uint i = 0; i < listItems.Length; i++)
                    {
                        listItems[i] = new GoogleDriveResult.ListItem((GoogleDriveNativeAPI.Item)Marshal.PtrToStructure(GoogleCloudNativeAPI.GetListItem(transfer, i), typeof(GoogleDriveNativeAPI.Item)));
                    }
                    break;

                case ResultType.NewDir:
                    // NewDir has no per-item results, so its one item reuses the overall result
                    // and is marked as a directory.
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

                case ResultType.Rename:
                case ResultType.Delete:
                case ResultType.Download:
                case ResultType.Upload:
                case ResultType.Move:
                case ResultType.Copy:
                    buffer = TransferNativeAPI.GetTransferBuffer(transfer);
                    transferItems = new TransferItem[TransferNativeAPI.GetTransferItemCount(transfer)];
                    // The items sit behind a cursor. SeekFirstTransferItem must run before the
                    // first read, and each path, result and type call reads the current item.
                    // Without the SeekNext at the end of each pass, every entry would repeat the
                    // first item. A Download of two files gives two TransferItems, each with its
                    // own result, alongside the overall Result.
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
                    commandType = ResultType.Empty;
                    break;
            }

            // Resumable transfers stay alive so they can be resumed later.
            if (!isResumable)
            {
                // Release comes last because every read above needs the live handle.
                TransferNativeAPI.ReleaseTransfer(transfer);
            }
        }

        internal IntPtr Buffer => buffer;

        /// <summary>
        /// Null for listings, failures and Empty results; NewDir and file operations fill it.
        /// </summary>
        public BaseTransferItem[] Details => transferItems;

        public ResultType DaldevelProtocolsCommandType => commandType;

        public IntPtr Id => transferId;

        public bool IsResumable => isResumable;

        public CompletionCode Result => result;

        public IDaldevelProtocolsResultListItem[] GetList()
        {
            // Never null: a result without a listing gives an empty array.
            return listItems?.OfType<IDaldevelProtocolsResultListItem>().ToArray() ?? new IDaldevelProtocolsResultListItem[0];
        }
    }
}
