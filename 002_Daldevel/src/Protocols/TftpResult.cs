/*
 * Captures the outcome of a native TFTP transfer handle in one pass. The constructor reads result,
 * type, resumability and tag through TransferNativeAPI. For downloads and uploads it also takes
 * the buffer pointer and walks the item cursor. It then releases the handle unless the transfer is
 * resumable, and the properties afterwards only return what was stored.
 */
using System;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A result of a TFTP download or upload, read like the other results; TFTP has no listing.
    /// </summary>
    public class TftpResult : IDaldevelProtocolsResult
    {
        /// <summary>
        /// Taken from the handle for downloads and uploads only, and IntPtr.Zero otherwise. This
        /// class only stores the pointer; it neither copies nor frees what it points to.
        /// </summary>
        readonly IntPtr buffer;
        readonly ResultType commandType;
        readonly bool isResumable;
        readonly CompletionCode result;
        readonly IntPtr transferId;
        readonly TransferItem[] transferItems;

        public class TransferItem : BaseTransferItem
        {
        }

        /// <summary>
        /// A zero transfer pointer stands for a failed call; the result is then FAIL with type
        /// Empty and no items.
        /// </summary>
        internal TftpResult(IntPtr transfer)
        {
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

            if (commandType == ResultType.Download || commandType == ResultType.Upload)
            {
                buffer = TransferNativeAPI.GetTransferBuffer(transfer);
                // Items follow the same cursor order as the SCP result: rewind first, read path,
                // result and type, then advance.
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
            }
            else
            {
                // Any other type, such as a listing or a command, becomes Empty and leaves Details
                // null.
                commandType = ResultType.Empty;
            }

            if (!isResumable)
            {
                TransferNativeAPI.ReleaseTransfer(transfer);
            }
        }

        internal IntPtr Buffer => buffer;

        public BaseTransferItem[] Details => transferItems;

        public ResultType DaldevelProtocolsCommandType => commandType;

        public IntPtr Id => transferId;

        public CompletionCode Result => result;

        public IDaldevelProtocolsResultListItem[] GetList()
        {
            // Always returns a new empty array, since TFTP results carry no listing.
            return new IDaldevelProtocolsResultListItem[0];
        }
    }
}
