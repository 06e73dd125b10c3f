/*
 * Declares the native FTP entry points that the managed protocol layer calls. A context comes from
 * CreateContext, and most other entries take that context as their first argument. AddItem,
 * Connect and the operation calls (Get, Put, Move, Rename, Delete, NewDir, QueryList, GetToMem,
 * PutFromMem, IsConnected) return an IntPtr transfer handle. FtpResult wraps that handle and reads
 * list entries from it through GetListItemCount and GetListItem. Resume, PauseTransfer,
 * UnpauseTransfer and Abort take both the context and a transfer handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
	/// <summary>
	/// P/Invoke bindings to the DaldevelProtocols native library. Every entry uses Cdecl, so the
	/// calling convention must match the native exports or the stack is corrupted on return.
	/// </summary>
	internal class FtpNativeAPI
	{
		/// <summary>
		/// Sequential layout with these exact field types fixes the byte offsets, so changing,
		/// reordering or removing any field shifts every later field and garbles the entries read
		/// through Marshal.PtrToStructure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Item
		{
			/// <summary>
			/// Points to UTF-8 text, which FtpResult decodes with
			/// DaldevelProtocolsHelper.StringFromNativeUtf8.
			/// </summary>
			public IntPtr FileName;
			public Int64 FileSize;
			public Int16 Year;
			/// <summary>
			/// Zero-based: FtpResult adds 1 before building a DateTime, so 0 becomes January.
			/// </summary>
			public sbyte Month;
			public sbyte Day;
			/// <summary>
			/// FtpResult reads a negative Hour, Min or Sec as a date without a time of day.
			/// </summary>
			public sbyte Hour;
			public sbyte Min;
			public sbyte Sec;
			/// <summary>
			/// Nothing in C# reads Dummy, but it holds IsDirectory at its sequential position after
			/// Sec.
			/// </summary>
			public Byte Dummy;
			/// <summary>
			/// FtpResult treats any nonzero value as a directory.
			/// </summary>
			public Byte IsDirectory;
		}

		[DllImport("DaldevelProtocols", EntryPoint = "FtpAbort", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Abort(IntPtr context, IntPtr transfer);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpAddItem", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr AddItem(IntPtr context, IntPtr sourcePath, Byte isRemote);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpConnect", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int16 Connect(IntPtr context);

		/// <summary>
		/// The delegate goes to native code as a function pointer, so the caller must keep a
		/// managed reference to it for as long as the context can call back. Otherwise the garbage
		/// collector may collect it. transferChannelCount and isPassive are plain bytes, and
		/// isPassive is presumably nonzero for true.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "FtpNew", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr CreateContext([In] UInt16 instance, CallbackFromNative callback, [In] Byte transferChannelCount, [In] Byte isPassive);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpDelete", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Delete(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpDisconnect", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Disconnect(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpGet", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Get(IntPtr context, IntPtr destinationDir, [In] Byte mode, [In] Byte isTransferAscii);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpGetHomeDir", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr GetHomeDir(IntPtr context);

		/// <summary>
		/// index should run from 0 to GetListItemCount(transfer) - 1. The returned pointer is read
		/// as an Item.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "FtpGetListItem", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr GetListItem(IntPtr transfer, [In] UInt32 index);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpGetListItemCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern UInt32 GetListItemCount(IntPtr transfer);

		/// <summary>
		/// bufferSize gives the byte count of buffer, and sourcePath is the remote file to read
		/// into it.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "FtpGetToMem", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr GetToMem(IntPtr context, IntPtr buffer, [In] UInt32 bufferSize, [In] IntPtr sourcePath);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpIsConnected", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr IsConnected(IntPtr context, IntPtr item);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpMove", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Move(IntPtr context, IntPtr destinationDir, [In] Byte mode);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpNewDir", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr NewDir(IntPtr context, IntPtr remotePath);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpPut", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Put(IntPtr context, IntPtr destinationDir, [In] Byte mode, [In] Byte isTransferAscii);

		/// <summary>
		/// The memory counterpart of Put: bufferSize bytes from buffer are sent to destPath.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "FtpPutFromMem", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr PutFromMem(IntPtr context, IntPtr destPath, IntPtr buffer, [In] UInt32 bufferSize);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpQueryList", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr QueryList(IntPtr context, IntPtr path);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpRelease", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Release(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpRename", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Rename(IntPtr context, IntPtr remotePath, IntPtr newItemName, [In] Byte mode);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpPauseTransfer", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr PauseTransfer(IntPtr context, IntPtr transfer);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpUnpauseTransfer", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer);

		/// <summary>
		/// Returns a byte flag, with nonzero read as pause being available for this context.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "FtpIsPauseSupported", CallingConvention = CallingConvention.Cdecl)]
		public static extern Byte IsPauseSupported(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "FtpSetTransferBufferSize", CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetTransferBufferSize(IntPtr context, [In] UInt32 size);

		/// <summary>
		/// FtpResult does not release resumable transfer handles, so such a handle can still be
		/// passed here. isOverwrite is a byte flag.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "FtpResume", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Resume(IntPtr context, IntPtr transfer, [In] Byte isOverwrite);
	}
}
