/*
 * Gives the SCP client an IScpNative to call. Each member passes its arguments unchanged to the
 * DscpNativeAPI import of the same role and returns that import's result, with no checks,
 * conversion or state of its own. Keeping the calls behind the interface lets callers use the
 * native SCP functions without calling the imports directly.
 */
using System;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Forwards each IScpNative call one to one to DscpNativeAPI, as DsftpNative does for SFTP.
    /// </summary>
    internal class DscpNative : IScpNative
    {
        public void Abort(IntPtr context, IntPtr transfer) => DscpNativeAPI.Abort(context, transfer);
        /// <summary>
        /// The byte isRemote tells the native side whether sourcePath names a remote or a local
        /// item; sourcePath points to NUL-terminated UTF-8 text.
        /// </summary>
        public IntPtr AddItem(IntPtr context, IntPtr sourcePath, byte isRemote) => DscpNativeAPI.AddItem(context, sourcePath, isRemote);
        public short Connect(IntPtr context) => DscpNativeAPI.Connect(context);
        public IntPtr Copy(IntPtr context, IntPtr destinationDir, byte mode) => DscpNativeAPI.Copy(context, destinationDir, mode);
        /// <summary>
        /// The callback delegate crosses to native code. The caller must keep a reference to it for
        /// as long as the context exists, or the garbage collector may free it.
        /// </summary>
        public IntPtr CreateContext(ushort handle, CallbackFromNative callback) => DscpNativeAPI.CreateContext(handle, callback);
        public IntPtr Delete(IntPtr context) => DscpNativeAPI.Delete(context);
        public void Disconnect(IntPtr context) => DscpNativeAPI.Disconnect(context);
        public IntPtr Execute(IntPtr context, IntPtr command) => DscpNativeAPI.Execute(context, command);
        public IntPtr Get(IntPtr context, IntPtr destinationDir, byte mode) => DscpNativeAPI.Get(context, destinationDir, mode);
        public IntPtr GetHomeDir(IntPtr context) => DscpNativeAPI.GetHomeDir(context);
        public IntPtr GetListItem(IntPtr transfer, uint index) => DscpNativeAPI.GetListItem(transfer, index);
        public uint GetListItemCount(IntPtr transfer) => DscpNativeAPI.GetListItemCount(transfer);
        public IntPtr GetReply(IntPtr transfer) => DscpNativeAPI.GetReply(transfer);
        public IntPtr Move(IntPtr context, IntPtr destinationDir, byte mode) => DscpNativeAPI.Move(context, destinationDir, mode);
        public IntPtr NewDir(IntPtr context, IntPtr remotePath) => DscpNativeAPI.NewDir(context, remotePath);
        public IntPtr Put(IntPtr context, IntPtr destinationDir, byte mode) => DscpNativeAPI.Put(context, destinationDir, mode);
        public IntPtr PauseTransfer(IntPtr context, IntPtr transfer) => DscpNativeAPI.PauseTransfer(context, transfer);
        public IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer) => DscpNativeAPI.UnpauseTransfer(context, transfer);
        public IntPtr QueryList(IntPtr context, IntPtr item) => DscpNativeAPI.QueryList(context, item);
        public void Release(IntPtr context) => DscpNativeAPI.Release(context);
        public IntPtr Rename(IntPtr context, IntPtr remotePath, IntPtr newItemName, byte mode) => DscpNativeAPI.Rename(context, remotePath, newItemName, mode);
        public void SetShowHidden(IntPtr context, byte isShowHidden) => DscpNativeAPI.SetShowHidden(context, isShowHidden);
        public void SetTransferBufferSize(IntPtr context, uint size) => DscpNativeAPI.SetTransferBufferSize(context, size);
        /// <summary>
        /// isOverwrite and the other flags here travel as single bytes, not as the 4-byte BOOL used
        /// by GoogleCloudNativeAPI.Resume.
        /// </summary>
        public IntPtr Resume(IntPtr context, IntPtr transfer, byte isOverwrite) => DscpNativeAPI.Resume(context, transfer, isOverwrite);
    }
}
