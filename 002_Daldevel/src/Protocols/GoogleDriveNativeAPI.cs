/*
 * Declares the managed entry points into the native DaldevelProtocols library for Google Drive
 * work. A context is created with a numeric handle and a callback, driven through calls that
 * mostly return an IntPtr, and finally released. Listing results are read back through
 * GetListItemCount and GetListItem, whose entries marshal into the Item struct declared here;
 * GoogleDriveResult drives that pair. Abort, Resume, PauseTransfer and UnpauseTransfer take a
 * transfer pointer alongside the context, while the other operations take only the context plus
 * their own arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Static P/Invoke surface over the native DaldevelProtocols library; every entry point uses
    /// the Cdecl convention, so a mismatched convention on any declaration would corrupt the stack
    /// on return.
    /// </summary>
    class GoogleDriveNativeAPI
    {
        /// <summary>
        /// Field order and widths must match the native item struct exactly, because
        /// Marshal.PtrToStructure copies it by sequential layout. One field of the wrong size
        /// shifts every field after it. ID, Name, MimeType and LastModified are pointers to native
        /// text that GoogleDriveResult.ListItem turns into strings, with a zero pointer giving an
        /// empty string or DateTime.MinValue there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
        public struct Item
        {
            public IntPtr ID;
            public IntPtr Name;
            public IntPtr MimeType;
            public IntPtr LastModified;
            /// <summary>
            /// Size is carried as a pointer, while the numeric size comes from FileSize; ListItem
            /// takes its size only from FileSize.
            /// </summary>
            public IntPtr Size;
            public long FileSize;
            public int IDOffset;
            public int NameOffset;
            public int MimeTypeOffset;
            public int LastModifiedOffset;
            public int SizeOffset;
            /// <summary>
            /// A single byte; ListItem treats any nonzero value as a directory.
            /// </summary>
            public byte IsDirectory;
        }

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveAbort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Abort(IntPtr context, IntPtr transfer);
        /// <summary>
        /// Returns a short status code instead of a pointer, unlike most of the operation calls
        /// below.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern short Connect(IntPtr context);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(IntPtr context);
        /// <summary>
        /// Takes a caller-supplied buffer and a length and returns nothing, so the managed side
        /// owns the memory that receives the verifier.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveGenerateCodeVerifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GenerateCodeVerifier(IntPtr buffer, uint codeLength);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveGetRefreshToken", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetRefreshToken(IntPtr context);
        /// <summary>
        /// A C# bool parameter is marshaled by default as a four-byte Win32 BOOL, so the native
        /// side must read these flags as a four-byte integer. The byte mode parameters further down
        /// are passed as a single byte instead.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveChangeIncludeTeamDrivesTo", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ChangeIncludeTeamDrivesTo(IntPtr context, bool includeTeamDrive);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveQueryList", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr QueryList(IntPtr context, IntPtr parentId, bool sharedWithMeFiles);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveEmptyTrash", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EmptyTrash(IntPtr context);
        /// <summary>
        /// Mixes both widths in one call: mode is passed as one byte and isDirectory as a four-byte
        /// BOOL.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveRename", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Rename(IntPtr context, IntPtr itemId, IntPtr newName, IntPtr parentId, byte mode, bool isDirectory);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveNewCollection", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NewDir(IntPtr context, IntPtr newCollectionName, IntPtr parentId, byte mode);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveAddItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AddItem(IntPtr context, IntPtr itemId, IntPtr itemName);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveAddItemResume", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AddItemResume(IntPtr context, IntPtr itemPath);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveAddLocalItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AddLocalItem(IntPtr context, IntPtr localDirectoryPath, IntPtr itemName);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveMove", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Move(IntPtr context, IntPtr newParentId, IntPtr previousParentId, byte mode);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveCopy", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Copy(IntPtr context, IntPtr newParentId, byte mode);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveDelete", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Delete(IntPtr context);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveGet", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Get(IntPtr context, IntPtr destinationDir, byte mode);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDrivePut", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Put(IntPtr context, IntPtr newParentId, byte mode);
        /// <summary>
        /// The caller provides both the buffer and its size in bytes, so the native side writes
        /// into managed-owned memory rather than allocating.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveGetToMem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetToMem(IntPtr context, IntPtr buffer, uint bufferSize, IntPtr itemId);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDrivePutFromMem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PutFromMem(IntPtr context, IntPtr newFileName, IntPtr newParentId, IntPtr buffer, uint bufferSize, byte mode);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveGetFolder", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetFolder(IntPtr context, IntPtr destinationDir, byte mode);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDrivePutFolder", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PutFolder(IntPtr context, IntPtr newParentId, byte mode);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveResume", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Resume(IntPtr context, IntPtr transfer, bool overwriteAllItems);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDrivePauseTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PauseTransfer(IntPtr context, IntPtr transfer);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveUnpauseTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer);

        /// <summary>
        /// Valid indexes run from 0 to GetListItemCount minus one. GoogleDriveResult loops over
        /// exactly that range and reads each returned pointer as an Item.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveGetListItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetListItem(IntPtr transfer, uint index);
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveGetListItemCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetListItemCount(IntPtr transfer);

        /// <summary>
        /// The callback delegate is turned into a native function pointer that does not keep the
        /// delegate alive. The caller must therefore hold a managed reference to it for as long as
        /// the context exists.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(UInt16 handle, CallbackFromNative callback, bool useAndroidConflictDetectionMode, bool includeTeamDrives);
        /// <summary>
        /// Frees the context created by CreateContext; the pointer must not be passed to any other
        /// call afterwards.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleDriveTransferContextGetItemNameIndex", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TransferContextGetItemNameIndex(IntPtr transfer);
    }

}
