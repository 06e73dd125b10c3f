/*
 * Implements ISftpNative by forwarding every member, with identical arguments, to the matching
 * static extern in DsftpNativeAPI, so code such as SftpResult can depend on the interface instead
 * of the P/Invoke class. No member checks, converts or caches anything: handles, status codes and
 * zero pointers pass through unchanged in both directions. A context from CreateContext is the
 * first argument of most other members, while the list accessors take a transfer handle instead.
 */
using System;

namespace Daldevel.Protocols
{
    internal class DsftpNative : ISftpNative
    {
        public void Abort(IntPtr context, IntPtr transfer) => DsftpNativeAPI.Abort(context, transfer);
        public IntPtr AddItem(IntPtr context, IntPtr sourcePath, byte isRemote) => DsftpNativeAPI.AddItem(context, sourcePath, isRemote);
        public short Connect(IntPtr context) => DsftpNativeAPI.Connect(context);
        public IntPtr Copy(IntPtr context, IntPtr destinationDir, byte mode) => DsftpNativeAPI.Copy(context, destinationDir, mode);
        /// <summary>
        /// The callback delegate reaches native code as a function pointer, so the caller must keep
        /// the delegate referenced for as long as the native side may invoke it, or the garbage
        /// collector can collect it.
        /// </summary>
        public IntPtr CreateContext(ushort handle, CallbackFromNative callback) => DsftpNativeAPI.CreateContext(handle, callback);
        public IntPtr Delete(IntPtr context) => DsftpNativeAPI.Delete(context);
        public void Disconnect(IntPtr context) => DsftpNativeAPI.Disconnect(context);
        public IntPtr Get(IntPtr context, IntPtr destinationDir, byte mode) => DsftpNativeAPI.Get(context, destinationDir, mode);
        public IntPtr GetToMem(IntPtr context, IntPtr buffer, uint bufferSize, IntPtr sourcePath) => DsftpNativeAPI.GetToMem(context, buffer, bufferSize, sourcePath);
        public IntPtr GetHomeDir(IntPtr context) => DsftpNativeAPI.GetHomeDir(context);
        /// <summary>
        /// SftpResult calls this for indices 0 up to GetListItemCount minus one and copies each
        /// returned entry out with Marshal.PtrToStructure.
        /// </summary>
        public IntPtr GetListItem(IntPtr transfer, uint index) => DsftpNativeAPI.GetListItem(transfer, index);
        public uint GetListItemCount(IntPtr transfer) => DsftpNativeAPI.GetListItemCount(transfer);
        public IntPtr Move(IntPtr context, IntPtr destinationDir, byte mode) => DsftpNativeAPI.Move(context, destinationDir, mode);
        public IntPtr NewDir(IntPtr context, IntPtr remotePath) => DsftpNativeAPI.NewDir(context, remotePath);
        public IntPtr Put(IntPtr context, IntPtr destinationDir, byte mode) => DsftpNativeAPI.Put(context, destinationDir, mode);
        public IntPtr PauseTransfer(IntPtr context, IntPtr transfer) => DsftpNativeAPI.PauseTransfer(context, transfer);
        public IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer) => DsftpNativeAPI.UnpauseTransfer(context, transfer);
        public IntPtr PutFromMem(IntPtr context, IntPtr destPath, IntPtr buffer, uint bufferSize) => DsftpNativeAPI.PutFromMem(context, destPath, buffer, bufferSize);
        public IntPtr QueryList(IntPtr context, IntPtr item) => DsftpNativeAPI.QueryList(context, item);
        public void Release(IntPtr context) => DsftpNativeAPI.Release(context);
        public IntPtr Rename(IntPtr context, IntPtr remotePath, IntPtr newItemName, byte mode) => DsftpNativeAPI.Rename(context, remotePath, newItemName, mode);
        /// <summary>
        /// Boolean options travel as a byte rather than bool, matching the extern signatures in
        /// DsftpNativeAPI.
        /// </summary>
        public void SetShowHidden(IntPtr context, byte isShowHidden) => DsftpNativeAPI.SetShowHidden(context, isShowHidden);
        public void SetTransferBufferSize(IntPtr context, uint size) => DsftpNativeAPI.SetTransferBufferSize(context, size);
        public IntPtr Resume(IntPtr context, IntPtr transfer, byte isOverwrite) => DsftpNativeAPI.Resume(context, transfer, isOverwrite);
    }
}
