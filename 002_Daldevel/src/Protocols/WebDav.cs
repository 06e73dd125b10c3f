/*
 * Declares the native WebDAV entry points and turns the transfer handles they return into managed
 * results. Most operations return an IntPtr transfer. WebDavResult reads it through
 * TransferNativeAPI and the list accessors, all inside its constructor, copying names, results and
 * list entries into managed arrays. After that copy the transfer is released unless it is
 * resumable, so afterwards the result's data lives in managed arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Cdecl P/Invoke declarations; paths and names are passed as IntPtr pointers, not as
    /// marshalled strings.
    /// </summary>
    internal class WebDavNativeAPI
    {
        /// <summary>
        /// Sequential layout mirrors a native list entry; field order and types must match the
        /// native struct for PtrToStructure to read it correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Item
        {
            public IntPtr FileName;

            public IntPtr DisplayName;

            public IntPtr LastModified;

            public long FileSize;

            /// <summary>
            /// The length fields are not used by ListItem, which reads each string up to its NUL.
            /// </summary>
            public short FileNameLength;

            public short DisplayNameLength;

            public short LastModifiedLength;

            public byte IsDirectory;
        }

        [DllImport("DaldevelProtocols", EntryPoint="WebDavAbort", CallingConvention=CallingConvention.Cdecl)]
        public static extern void Abort(IntPtr context,
            IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavAddItem", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr AddItem(IntPtr context,
            IntPtr sourcePath,
            byte isRemote);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavConnect", CallingConvention=CallingConvention.Cdecl)]
        public static extern short Connect(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavCopy", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Copy(IntPtr context,
            IntPtr destinationDir,
            byte mode);

        /// <summary>
        /// callback is a delegate the native side can call, so the managed caller has to keep it
        /// reachable for as long as the context lives.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint="WebDavNew", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(ushort handle,
            CallbackFromNative callback,
            byte transferChannelCount);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavDelete", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Delete(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavDisconnect", CallingConvention=CallingConvention.Cdecl)]
        public static extern void Disconnect(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavGet", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Get(IntPtr context,
            IntPtr destinationDir,
            byte mode);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavGetToMem", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr GetToMem(IntPtr context,
            IntPtr buffer,
            uint bufferSize,
            IntPtr sourcePath);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavGetListItem", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr GetListItem(IntPtr transfer,
            uint index);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavGetListItemCount", CallingConvention=CallingConvention.Cdecl)]
        public static extern uint GetListItemCount(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavIsConnected", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr IsConnected(IntPtr context,
            IntPtr item);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavMove", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Move(IntPtr context,
            IntPtr destinationDir,
            byte mode);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavNewCollection", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr NewDir(IntPtr context,
            IntPtr remotePath);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavPut", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Put(IntPtr context,
            IntPtr destinationDir,
            byte mode);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavPutFromMem", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr PutFromMem(IntPtr context,
            IntPtr destPath,
            IntPtr buffer,
            uint bufferSize);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavQueryList", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr QueryList(IntPtr context,
            IntPtr item);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavRelease", CallingConvention=CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavRename", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Rename(IntPtr context,
            IntPtr remotePath,
            IntPtr newItemName,
            byte mode);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavSetTransferBufferSize", CallingConvention= CallingConvention.Cdecl)]
        public static extern void SetTransferBufferSize(IntPtr context, uint size);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavResume", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Resume(IntPtr context,
            IntPtr transfer,
            byte isOverwrite);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavPauseTransfer", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr PauseTransfer(IntPtr context,
            IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint="WebDavUnpauseTransfer", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr UnpauseTransfer(IntPtr context,
            IntPtr transfer);
    }

    /// <summary>
    /// Snapshot of one native transfer, filled entirely in the constructor and read-only
    /// afterwards.
    /// </summary>
    public class WebDavResult : IDaldevelProtocolsResult
    {
        readonly IntPtr buffer;

        readonly ResultType commandType;

        readonly bool isResumable;

        readonly WebDavResult.ListItem[] listItems;

        readonly CompletionCode result;

        /// <summary>
        /// Stored as received; when the transfer is not resumable, it is released at the end of the
        /// constructor.
        /// </summary>
        readonly IntPtr transfer;

        /// <summary>
        /// Tag read from the transfer and exposed as Id.
        /// </summary>
        readonly IntPtr transferId;

        readonly BaseTransferItem[] transferItems;

        /// <summary>
        /// A zero transfer gives Result FAIL and type Empty, with neither details nor a list.
        /// </summary>
        internal WebDavResult(IntPtr transfer)
        {
            this.transfer = transfer;

            if (transfer == IntPtr.Zero)
            {
                result = CompletionCode.FAIL;

                commandType = ResultType.Empty;

                isResumable = false;

                transferId = IntPtr.Zero;
            }
            else
            {
                // These four values are read for every non-zero transfer, before the type-specific
                // details.
                result = (CompletionCode)TransferNativeAPI.GetTransferResult(transfer);

                commandType = (ResultType)TransferNativeAPI.GetTransferType(transfer);

                isResumable = TransferNativeAPI.IsTransferResumable(transfer) != 0;

                transferId = TransferNativeAPI.GetTransferTag(transfer);

                // Depending on the type, either listItems or transferItems is filled and the other
                // stays null; for unknown types both stay null.
                switch (commandType)
                {
                    case ResultType.List:
                    {
                        // Each native entry is copied into a managed ListItem now, strings
                        // included, because the transfer may be released below.
                        uint listItemCount = WebDavNativeAPI.GetListItemCount(this.transfer);

                        listItems = new WebDavResult.ListItem[(int)listItemCount];

                        for (uint i = 0; i < listItemCount; i++)
                        {
                            WebDavNativeAPI.Item item = (WebDavNativeAPI.Item)Marshal.PtrToStructure(WebDavNativeAPI.GetListItem(this.transfer, i), typeof(WebDavNativeAPI.Item));
                            listItems[(int)i] = new WebDavResult.ListItem(item);
                        }
                        break;
                    }
                    
                    case ResultType.NewDir:
                    case ResultType.IsConnected:
                    {
                        // A single detail for the created directory or the tested path; its result
                        // is the transfer's overall result and it is always marked as a directory.
                        transferItems = new WebDavResult.TransferItem[1];

                        var item = new WebDavResult.TransferItem();

                        IntPtr itemName = TransferNativeAPI.GetTransferItemPath(this.transfer);

                        item.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(itemName);

                        item.Result = (CompletionCode)TransferNativeAPI.GetTransferResult(this.transfer);

                        item.IsDirectory = true;

                        transferItems[0] = item;

                        break;
                    }

                    case ResultType.Rename:
                    case ResultType.Delete:
                    case ResultType.Download:
                    case ResultType.Upload:
                    case ResultType.Move:
                    case ResultType.Copy:
                    {
                        // The buffer pointer is taken before the transfer may be released, and is
                        // exposed only internally through Buffer.
                        this.buffer = TransferNativeAPI.GetTransferBuffer(this.transfer);

                        uint transferItemCount = TransferNativeAPI.GetTransferItemCount(this.transfer);

                        transferItems = new WebDavResult.TransferItem[(int)transferItemCount];

                        // The transfer keeps an item cursor: SeekFirst positions it, each getter
                        // reads the current item, and SeekNext advances it, so these calls must
                        // stay in this order.
                        TransferNativeAPI.SeekFirstTransferItem(this.transfer);

                        for (int i = 0; i < (int)transferItemCount; i++)
                        {
                            var item = new WebDavResult.TransferItem();

                            IntPtr itemPath = TransferNativeAPI.GetTransferItemPath(this.transfer);
                            item.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(itemPath);

                            item.Result = (CompletionCode) TransferNativeAPI.GetTransferItemResult(this.transfer);
                            item.IsDirectory = TransferNativeAPI.GetTransferItemType(this.transfer) != 0;

                            transferItems[i] = item;

                            TransferNativeAPI.SeekNextTransferItem(this.transfer);
                        }
                        break;
                    }

                    // Any other native type is reported as Empty, with neither list nor details.
                    default:
                    {
                        commandType=ResultType.Empty;
                        break;
                    }
                }
                
                // Resumable transfers stay alive, so the handle remains usable for a later resume;
                // all others are released once their data has been copied.
                if (!isResumable)
                {
                    TransferNativeAPI.ReleaseTransfer(transfer);
                }
            }
        }

        public ResultType CommandType
        {
            get
            {
                return this.commandType;
            }
        }

        /// <summary>
        /// Null for list results, zero transfers and unknown types.
        /// </summary>
        public BaseTransferItem[] Details
        {
            get
            {
                return this.transferItems;
            }
        }

        /// <summary>
        /// Same value as CommandType, exposed for the interface.
        /// </summary>
        public ResultType DaldevelProtocolsCommandType
        {
            get
            {
                return this.commandType;
            }
        }

        public IntPtr Id
        {
            get
            {
                return this.transferId;
            }
        }

        public bool IsResumable
        {
            get
            {
                return this.isResumable;
            }
        }

        public WebDavResult.ListItem[] List
        {
            get
            {
                return this.listItems;
            }
        }

        public CompletionCode Result
        {
            get
            {
                return this.result;
            }
        }

        internal IntPtr Buffer
        {
            get
            {
                return this.buffer;
            }
        }

        /// <summary>
        /// Never returns null: results that are not lists give an empty array. OfType boxes each
        /// ListItem struct into the interface.
        /// </summary>
        public IDaldevelProtocolsResultListItem[] GetList()
        {
            WebDavResult.ListItem[] list = this.List;
            if (list != null)
            {
                return list.OfType<IDaldevelProtocolsResultListItem>().ToArray<IDaldevelProtocolsResultListItem>();
            }
            return new IDaldevelProtocolsResultListItem[0];
        }

        public struct ListItem: IDaldevelProtocolsResultListItem
        {
            /// <summary>
            /// A zero FileName pointer becomes an empty name. LastModified is parsed with the RFC
            /// 1123 "r" pattern and falls back to default(DateTime) when the pointer is zero or the
            /// text is not in that format.
            /// </summary>
            internal ListItem(WebDavNativeAPI.Item raw) : this()
            {
                if (raw.FileName != IntPtr.Zero)
                {
                    this.FileName = DaldevelProtocolsHelper.StringFromNativeUtf8(raw.FileName);
                }
                else
                {
                    this.FileName = string.Empty;
                }
                this.FileSize = raw.FileSize;
                if (raw.LastModified != IntPtr.Zero)
                {
                    // Read as ANSI up to the first NUL; LastModifiedLength is not consulted.
                    string lastModifiedText = Marshal.PtrToStringAnsi(raw.LastModified);
                    try
                    {
                        LastModified = DateTime.ParseExact(lastModifiedText, "r", null);
                    }
                    catch (FormatException)
                    {
                        LastModified = default(DateTime);
                    }
                }
                else
                {
                    LastModified = default(DateTime);
                }
                this.IsDirectory = raw.IsDirectory != 0;
            }

            public string FileName
            {
                get;
                private set;
            }

            public long FileSize
            {
                get;
                private set;
            }

            public bool IsDirectory
            {
                get;
                private set;
            }

            public DateTime LastModified
            {
                get;
                private set;
            }

            /// <summary>
            /// Name and Size alias FileName and FileSize for IDaldevelProtocolsResultListItem.
            /// </summary>
            public string Name
            {
                get
                {
                    return this.FileName;
                }
            }

            public long Size
            {
                get
                {
                    return this.FileSize;
                }
            }
        }

        /// <summary>
        /// Adds no members; the WebDavResult constructor fills Name, Result and IsDirectory,
        /// inherited from BaseTransferItem.
        /// </summary>
        public class TransferItem : BaseTransferItem
        {
            public TransferItem()
            {
                
            }
        }
    }
}
