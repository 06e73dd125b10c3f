/*
 * Declares the contract of a file transfer and terminal component: client interfaces for remote
 * file operations, a terminal control with its connection, display, logging, recording and
 * playback settings, internal interfaces for native calls, and the enums, delegates, structs and
 * constant tables they share. Calls that start a file operation return an IntPtr, and Abort, the
 * Resume calls, PeekTransferProgress, GetCompletedTransfer and the pause calls take such an IntPtr
 * back. The Progress event hands one out as transferId. Every enum here assigns its numbers
 * explicitly, so reordering declarations keeps each value, but renumbering a member changes what
 * any stored or exchanged number means.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Daldevel.Protocols
{
    /// <summary>
    /// SKIP is 0, so default(FileExistsResponse) and an unset field of this type both read as a
    /// skip rather than an abort.
    /// </summary>
    public enum FileExistsResponse
    {
        FILE_EXISTS_SKIP = 0,
        FILE_EXISTS_ABORT = 1,
        FILE_EXISTS_OVERWRITE = 2,
        FILE_EXISTS_OVERWRITE_ALL = 3
    }

    /// <summary>
    /// Default is 0, so a fresh value of this type read through IVT100Terminal.TerminalFontQuality
    /// means Default unless another member is set.
    /// </summary>
    public enum FontQuality
    {
        Default = 0,
        AntiAliased = 1,
        NonAntiAliased = 2,
        ClearType = 3
    }

    /// <summary>
    /// IVT100Terminal.LocalizeContextMenu takes this delegate and calls it with an id string to
    /// obtain the text to show.
    /// </summary>
    public delegate string GetLocalizedStringDelegate(string stringId);

    /// <summary>
    /// Base shape shared by file clients: Connect and Disconnect bracket a session, and the
    /// remaining members take the IntPtr ids that operation calls return. Abort names its parameter
    /// transfer while the others use transferId, but all take the same kind of IntPtr.
    /// </summary>
    public interface IBaseDaldevelProtocolsClient
    {
        // Gets the reason of the disconnection
        CompletionCode DisconnectionReason { get; }

        // Gets the home directory
        string HomeDir { get; }

        // Gets the connection state
        ConnectionState State { get; }

        int CurrentTransfers { get; }

        string User { get; }

        // Aborts transfer transferId
        void Abort(IntPtr transfer);

        // Aborts all transfers
        void AbortAll();

        // Retrieves completed transfers
        IDaldevelProtocolsResult[] GetCompletedTransfers();

        // Retrieves a specific completed transfer
        IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId);
        
        /// <summary>
        /// Returns a CompletionCode, unlike IDaldevelTerminal.Connect and ITerminalControl.Connect,
        /// which return bool, so failure handling differs between the client and terminal types.
        /// </summary>
        CompletionCode Connect();

        void Disconnect();

        /// <summary>
        /// One of three resume calls on a paused transfer id. This one and ResumeOverwriteAll take
        /// no path list, only Resume does, and all three return an IntPtr like the calls that start
        /// operations.
        /// </summary>
        IntPtr ResumeSkipAll(IntPtr transferId);

        // Restarts paused transfer transferId and overwrites all existing files and folders on the source
        IntPtr ResumeOverwriteAll(IntPtr transferId);
        
        // Restarts paused transfer transferId using overwritePaths and skips other existing files and folders on the source
        IntPtr Resume(IntPtr transferId, string[] overwritePaths);

        // Peeks the progress of the desired transfer
        ITransferProgress PeekTransferProgress(IntPtr transferId);
    }

    /// <summary>
    /// Playback contract: data is pushed in with Write, and DataNeeded is a plain EventHandler, so
    /// it carries no size or position. Times are long in JogTo, MaximumInactivity and
    /// SessionTimeEventHandler.
    /// </summary>
    public interface IDaldevelPlayer
    {
        event EventHandler DataNeeded;
        event SessionTimeEventHandler CurrentTimePlayed;

        long MaximumInactivity { get; set; }
        bool KeepOriginalSize { get; set; }
        bool SkipInactivity { get; set; }

        void Search(string text);
        void JogTo(long time);
        void BeginPlay();
        void StopPlay();
        void FrameAdvance();
        void FrameRegress();

        bool Write(byte[] data);
    }

    /// <summary>
    /// Adds the events and operation calls on top of the base client. Each operation returns an
    /// IntPtr id, and that id is what the base members and the Progress event's transferId refer
    /// to.
    /// </summary>
    public interface IDaldevelProtocolsClient : IBaseDaldevelProtocolsClient
    {
        event EventHandler Completed;
        event EventHandler Connected;
        event EventHandler Disconnected;
        event FileExistsEventHandler FileExist;
        event LogEventHandler Log;
        /// <summary>
        /// NeedSecretStringHandler returns a value. When several handlers are attached to a
        /// multicast delegate, invoking it yields only the last handler's return value, so the
        /// others' answers are discarded. The same holds for NeedPassword, NeedProxyPassword and
        /// the two verification events below.
        /// </summary>
        event NeedSecretStringHandler NeedKeyPassword;
        event NeedSecretStringHandler NeedPassword;
        event NeedSecretStringHandler NeedProxyPassword;
        event MultiProgressEventHandler Progress;
        /// <summary>
        /// Handlers receive a code from 1 to 3 and answer with a response numbered 4 to 6. The two
        /// ranges don't overlap, so passing a received code back as the answer gives a value that
        /// is no named response.
        /// </summary>
        event SshServerAuthenticationHandler SshServerAuthentication;
        event SslCertificateVerifyHandler SslCertificateVerify;

        // Gets the host name of the server
        string Host { get; }

        // Gets the server port
        int Port { get; }

        // Gets the number of parallel transfer channels used
        int TransferChannelCount { get; }

        // Deletes a file or a directory
        IntPtr Delete(string remotePath);

        // Deletes a collection of files or directors
        IntPtr Delete(string[] remotePaths);

        /// <summary>
        /// Optional-parameter defaults are copied into each call site when the caller is compiled.
        /// Changing TRANSFER_MODE_NORMAL here therefore reaches callers only after they are
        /// rebuilt. The same applies to every overload with a transferMode default.
        /// </summary>
        IntPtr Download(string remotePath, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);

        /// <summary>
        /// The array overload still returns one IntPtr, so the whole batch of remotePaths is
        /// identified by a single id rather than one per path.
        /// </summary>
        IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
        /// <summary>
        /// Entries for the listing are read from the completed result through
        /// IDaldevelProtocolsResult.GetList.
        /// </summary>
        IntPtr List(string path);
        /// <summary>
        /// Both the sources and the destination directory are remote paths, unlike Download and
        /// Upload, which have a local side.
        /// </summary>
        IntPtr Move(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
        IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
        IntPtr NewDir(string path);
        /// <summary>
        /// Takes a new name rather than a destination path, so moving to another directory goes
        /// through Move instead.
        /// </summary>
        IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
        /// <summary>
        /// The source parameter lacks the remote prefix that the destination carries, mirroring
        /// Download, where the destination is the local directory.
        /// </summary>
        IntPtr Upload(string path, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
        IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
    }

    /// <summary>
    /// Copy exists only on this derived interface. Code that holds an IDaldevelProtocolsClient must
    /// test for or cast to this type before copying.
    /// </summary>
    public interface IDaldevelProtocolsRemoteCopyClient : IDaldevelProtocolsClient
    {
        IntPtr Copy(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
        IntPtr Copy(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
    }

    /// <summary>
    /// Id is an IntPtr of the same kind the client calls return, and GetCompletedTransfer looks
    /// results up by such an id. DaldevelProtocolsCommandType uses ResultType, whose 0 is Empty.
    /// </summary>
    public interface IDaldevelProtocolsResult
    {
        BaseTransferItem[] Details { get; }
        ResultType DaldevelProtocolsCommandType { get; }
        IntPtr Id { get; }
        CompletionCode Result { get; }

        /// <summary>
        /// Per the List documentation, this is where listing entries are read once a List operation
        /// has completed.
        /// </summary>
        IDaldevelProtocolsResultListItem[] GetList();
    }

    /// <summary>
    /// Size is long and LastModified a DateTime. This differs from the ScpItem and SftpItem
    /// structs, which keep the date as separate small integer fields.
    /// </summary>
    public interface IDaldevelProtocolsResultListItem
    {
        bool IsDirectory { get; }
        DateTime LastModified { get; }
        string Name { get; }
        long Size { get; }
    }

    /// <summary>
    /// Pausing is split out from the client interfaces, and IsPauseTransferSupported is offered
    /// alongside PauseTransfer and UnpauseTransfer on this same interface.
    /// </summary>
    public interface IDaldevelProtocolsTransferStatus
    {
        bool IsPauseTransferSupported { get; }

        void PauseTransfer(IntPtr transferId);
        void UnpauseTransfer(IntPtr transferId);
    }

    /// <summary>
    /// NewData is a plain EventHandler with no payload, so bytes are obtained by calling Read.
    /// RecordingEnded reports a long time through SessionTimeEventHandler.
    /// </summary>
    public interface IDaldevelRecorder
    {
        event EventHandler NewData;
        event SessionTimeEventHandler RecordingEnded;

        byte[] Read();
    }

    /// <summary>
    /// A minimal terminal: Connect returns bool, and Send takes only a command string, without the
    /// delay overload that IVT100Terminal.Send has.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public interface IDaldevelTerminal
    {
        string Host { get; set; }
        NetworkFamilyHint InternetProtocol { get; set; }
        SecretString Password { get; set; }
        int Port { get; set; }
        string User { get; set; }

        bool Connect();
        void Disconnect();
        void Send(string command);
    }

    /// <summary>
    /// This interface has no access modifier, so it is internal to its assembly. CreateContext is
    /// the only member that takes neither a context nor a transfer pointer; instead it receives a
    /// UInt16 handle and a CallbackFromNative delegate. AddItem is the only member that accepts a
    /// source path. Copy, Delete, Get, Move and Put take only a destination and mode. Flags such as
    /// isRemote, isShowHidden and isOverwrite are passed as Byte rather than bool.
    /// </summary>
    interface ISftpNative
    {
        void Abort(IntPtr context, IntPtr transfer);
        IntPtr AddItem(IntPtr context, IntPtr sourcePath, Byte isRemote);
        short Connect(IntPtr context);
        IntPtr Copy(IntPtr context, IntPtr destinationDir, Byte mode);
        IntPtr CreateContext(UInt16 handle, CallbackFromNative callback);
        IntPtr Delete(IntPtr context);
        void Disconnect(IntPtr context);
        IntPtr Get(IntPtr context, IntPtr destinationDir, Byte mode);
        /// <summary>
        /// The buffer is described by a pointer plus a UInt32 size, so one call can cover at most
        /// UInt32.MaxValue bytes. PutFromMem uses the same pointer and size pair.
        /// </summary>
        IntPtr GetToMem(IntPtr context, IntPtr buffer, UInt32 bufferSize, IntPtr sourcePath);
        IntPtr GetHomeDir(IntPtr context);
        /// <summary>
        /// GetListItem and GetListItemCount take the transfer pointer instead of the context, and
        /// the index is UInt32 like the count.
        /// </summary>
        IntPtr GetListItem(IntPtr transfer, UInt32 index);
        UInt32 GetListItemCount(IntPtr transfer);
        IntPtr Move(IntPtr context, IntPtr destinationDir, Byte mode);
        IntPtr NewDir(IntPtr context, IntPtr remotePath);
        IntPtr Put(IntPtr context, IntPtr destinationDir, Byte mode);
        IntPtr PauseTransfer(IntPtr context, IntPtr transfer);
        IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer);
        IntPtr PutFromMem(IntPtr context, IntPtr destPath, IntPtr buffer, UInt32 bufferSize);
        IntPtr QueryList(IntPtr context, IntPtr item);
        void Release(IntPtr context);
        IntPtr Rename(IntPtr context, IntPtr remotePath, IntPtr newItemName, Byte mode);
        void SetShowHidden(IntPtr context, Byte isShowHidden);
        void SetTransferBufferSize(IntPtr context, UInt32 size);
        IntPtr Resume(IntPtr context, IntPtr transfer, Byte isOverwrite);
    }

    /// <summary>
    /// Holds the same members as ISftpNative except GetToMem and PutFromMem, and adds Execute and
    /// GetReply. It is also internal, because it has no modifier.
    /// </summary>
    interface IScpNative
    {
        void Abort(IntPtr context, IntPtr transfer);
        IntPtr AddItem(IntPtr context, IntPtr sourcePath, Byte isRemote);
        short Connect(IntPtr context);
        IntPtr Copy(IntPtr context, IntPtr destinationDir, Byte mode);
        IntPtr CreateContext(UInt16 handle, CallbackFromNative callback);
        IntPtr Delete(IntPtr context);
        void Disconnect(IntPtr context);
        IntPtr Execute(IntPtr context, IntPtr command);
        IntPtr Get(IntPtr context, IntPtr destinationDir, Byte mode);
        IntPtr GetHomeDir(IntPtr context);
        IntPtr GetListItem(IntPtr transfer, UInt32 index);
        UInt32 GetListItemCount(IntPtr transfer);
        /// <summary>
        /// Like GetListItem, GetReply takes the transfer pointer that a call such as Execute
        /// returns, not the context.
        /// </summary>
        IntPtr GetReply(IntPtr transfer);
        IntPtr Move(IntPtr context, IntPtr destinationDir, Byte mode);
        IntPtr NewDir(IntPtr context, IntPtr remotePath);
        IntPtr Put(IntPtr context, IntPtr destinationDir, Byte mode);
        IntPtr PauseTransfer(IntPtr context, IntPtr transfer);
        IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer);
        IntPtr QueryList(IntPtr context, IntPtr item);
        void Release(IntPtr context);
        IntPtr Rename(IntPtr context, IntPtr remotePath, IntPtr newItemName, Byte mode);
        void SetShowHidden(IntPtr context, Byte isShowHidden);
        void SetTransferBufferSize(IntPtr context, UInt32 size);
        IntPtr Resume(IntPtr context, IntPtr transfer, Byte isOverwrite);
    }

    /// <summary>
    /// A smaller terminal contract with connection settings and three events. Its Connect returns
    /// bool, as IDaldevelTerminal's does.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public interface ITerminalControl
    {
        event EventHandler Connected;
        event EventHandler Disconnected;
        event NeedSecretStringHandler NeedPassword;

        string Host { get; set; }
        SecretString Password { get; set; }
        int Port { get; set; }
        bool TcpKeepAlive { get; set; }
        string User { get; set; }

        bool Connect();
        void Disconnect();
    }

    /// <summary>
    /// Progress and Size are long, while MultiProgressEventHandler reports ulong. A percentage
    /// computed as Progress * 100 / Size gives 25 for 512 of 2048. With Size 0, integer division
    /// throws DivideByZeroException.
    /// </summary>
    public interface ITransferProgress
    {
        bool Completed { get; }
        long Progress { get; }
        long Size { get; }
    }

    /// <summary>
    /// The full terminal control. Most properties are settable configuration. DisconnectionReason,
    /// IsDisposed, IsRecording, PlayerTotalTime, RecordPath, RecordTime, SequenceResult, State,
    /// TerminalColors and TerminalError are read-only state. Several events return values, so the
    /// multicast rule applies: only the last attached handler's answer is used.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public interface IVT100Terminal
    {
        event EventHandler Beep;
        event EventHandler Connected;
        event SessionTimeEventHandler CurrentPlayTime;
        event EventHandler Disconnected;
        event LogEventHandler Log;
        event LogOverwriteEventHandler LogOverwrite;
        event EventHandler NativeClosed;
        event NeedSecretStringHandler NeedJumpHostKeyPassword;
        event NeedSecretStringHandler NeedJumpHostPassword;
        /// <summary>
        /// The user-name requests return a plain string through NeedStringHandler, while password
        /// and key-password requests return SecretString.
        /// </summary>
        event NeedStringHandler NeedJumpHostUser;
        event NeedSecretStringHandler NeedKeyPassword;
        event NeedSecretStringHandler NeedPassword;
        event NeedSecretStringHandler NeedProxyPassword;
        event NeedStringHandler NeedUser;
        event EventHandler NewRecordData;
        event PlaySizeChangeHandler PlaySizeChanged;
        event EventHandler PlayStopped;
        event SessionTimeEventHandler RecordEndTime;
        event EventHandler SequenceComplete;
        event SshInteractiveHandler SshInteractive;
        event SshIsServerKnownHandler SshIsServerKnown;
        event SshServerAuthenticationHandler SshServerAuthentication;

        AddressFamily AddressFamily { get; set; }
        bool AgentFwd { get; set; }
        bool ApplicationCursorKeys { get; set; }
        bool ApplicationKeypad { get; set; }
        bool AutoWrapMode { get; set; }
        bool BackspaceIsDelete { get; set; }
        bool CRImpliesLF { get; set; }
        System.Drawing.Color CursorBackground { get; set; }
        bool CursorBlink { get; set; }
        System.Drawing.Color CursorForeground { get; set; }
        CursorType CursorType { get; set; }
        System.Drawing.Color DefaultBackground { get; set; }
        System.Drawing.Color DefaultForeground { get; set; }
        bool DisableControlWheel { get; set; }
        CompletionCode DisconnectionReason { get; }
        string DoubleClickDelimiters { get; set; }
        Tunnel[] DynamicTunnels { get; set; }
        string ExpectedPasswordPrompt { get; set; }
        string ExpectedUserPrompt { get; set; }
        bool GssapiAuthentication { get; set; }
        bool GssapiDelegation { get; set; }
        string Host { get; set; }
        bool InteractiveAuthOnTerminal { get; set; }
        NetworkFamilyHint InternetProtocol { get; set; }
        bool IsDisposed { get; }
        bool IsRecording { get; }
        string JumpHostName { get; set; }
        SecretString JumpHostPassword { get; set; }
        int JumpHostPort { get; set; }
        string JumpHostPublicKeyData { get; set; }
        string JumpHostPublicKeyFilePath { get; set; }
        SecretString JumpHostPublicKeyPassword { get; set; }
        string JumpHostUser { get; set; }
        bool LFImpliesCR { get; set; }
        string LineCodePage { get; set; }
        KeyType LinuxFunctionKeys { get; set; }
        /// <summary>
        /// TriState numbers ForceOn as 0, so default(TriState) is ForceOn, not Auto.
        /// </summary>
        TriState LocalEcho { get; set; }
        Tunnel[] LocalTunnels { get; set; }
        LogContentType LogContentType { get; set; }
        string LogFileName { get; set; }
        bool LogToTerminal { get; set; }
        MouseType MouseIsXterm { get; set; }
        bool NoApplicationKeys { get; set; }
        bool NoDBackspace { get; set; }
        SecretString Password { get; set; }
        int PingInterval { get; set; }
        string PingText { get; set; }
        string PlaybackPath { get; set; }
        int PlayerMaxIdle { get; set; }
        long PlayerTotalTime { get; }
        int Port { get; set; }
        bool PreserveFormatingOnCopy { get; set; }
        NativeSshProtocol Protocol { get; set; }
        string ProxyConnectCommand { get; set; }
        int ProxyDnsLookup { get; set; }
        string ProxyExclusion { get; set; }
        string ProxyHost { get; set; }
        bool ProxyIncludeLocal { get; set; }
        SecretString ProxyPassword { get; set; }
        int ProxyPort { get; set; }
        /// <summary>
        /// Declared as int, not as the ProxyType enum. Storing (int)ProxyType.Http gives 4, and
        /// casting an int back to ProxyType accepts any number without checking that it is a
        /// defined member.
        /// </summary>
        int ProxyType { get; set; }
        string ProxyUser { get; set; }
        string PublicKeyData { get; set; }
        string PublicKeyFilePath { get; set; }
        SecretString PublicKeyPassword { get; set; }
        string RecordPath { get; }
        long RecordTime { get; }
        string RemoteCommand { get; set; }
        Tunnel[] RemoteTunnels { get; set; }
        bool ResetScrollOnDisplay { get; set; }
        bool RXVTHomeEnd { get; set; }
        int ScrollbackLines { get; set; }
        CompletionCode SequenceResult { get; }
        int SerialDataBits { get; set; }
        SerialFlowControl SerialFlowControl { get; set; }
        string SerialLine { get; set; }
        SerialParity SerialParity { get; set; }
        int SerialSpeed { get; set; }
        int SerialStopHalfbits { get; set; }
        bool SkipEnvironmentVariableSetup { get; set; }
        string SmartCardCertificateId { get; set; }
        string SmartCardCertificatePublicKey { get; set; }
        string SmartCardCertificateThumbprint { get; set; }
        bool SshNoShell { get; set; }
        ConnectionState State { get; }
        bool TcpKeepAlive { get; set; }
        System.Drawing.Color[] TerminalColors { get; }
        TerminalError TerminalError { get; }
        int TerminalFontHeight { get; set; }
        bool TerminalFontIsBold { get; set; }
        string TerminalFontName { get; set; }
        FontQuality TerminalFontQuality { get; set; }
        string TerminalType { get; set; }
        bool TryAgent { get; set; }
        bool TrySmartCardCertificateAuthentication { get; set; }
        string User { get; set; }
        bool Verbose { get; set; }
        int VerboseLevel { get; set; }
        string X11AuthFile { get; set; }
        X11AuthType X11AuthType { get; set; }
        string X11Display { get; set; }
        bool X11Forward { get; set; }

        void ClearScrollBack();
        void ClearSmartCardCertificateInformation();
        void CloseNativeContext();
        bool Connect();
        string CopyTerminalOutput();
        void Disconnect();
        void DisplaySmartCardCertificate();
        void JoinGroup(int group);
        void LeaveGroup();
        void LocalizeContextMenu(GetLocalizedStringDelegate getLocalized);
        void PlayerMoveTo(long time);
        byte[] PlayerRead();
        void PlayerReset();
        void PlayerStart();
        void PlayerStop();
        void PlayerWrite(byte[] data);
        void Reconfig();
        void RecordStart(string recordPath);
        void RecordStop();
        void ResetTerminal();
        /// <summary>
        /// The delay default of 0 is compiled into each caller, as with other optional parameters.
        /// The CommandSequence overload is a separate path for sending sequences.
        /// </summary>
        void Send(string text, int delay = 0);
        void Send(CommandSequence sequence);
        void SendBreak();
        void SendSignal(Signal signal);
        void SetSmartCardCertificate(SetSmartCardCertificateMethod certificateType);
        void SyntaxColoringAddItem(SyntaxColoring.Item item);
        void SyntaxColoringApplyChanges();
        void SyntaxColoringDeleteAll();
        void SyntaxColoringDeleteItem(SyntaxColoring.Item item);
        void SyntaxColoringDisableAll();
        void SyntaxColoringDisableItem(SyntaxColoring.Item item);
        void SyntaxColoringEnableAll();
        void SyntaxColoringEnableItem(SyntaxColoring.Item item);
        SyntaxColoring.Item[] SyntaxColoringGetAllItems();
    }

    /// <summary>
    /// Values run 0 to 14 without gaps and are used by LinuxFunctionKeys.
    /// </summary>
    public enum KeyType
    {
        Tilde = 0,
        Linux = 1,
        Xterm = 2,
        VT400 = 3,
        VT100P = 4,
        Sco = 5,
        Common = 6,
        Alternative = 7,
        HpUx = 8,
        Linux220 = 9,
        LinuxAlternative = 10,
        Pick = 11,
        VT52 = 12,
        Wyse = 13,
        XtermR6 = 14
    }

    public enum LogContentType
    {
        None = 0,
        Ascii = 1,
        Debug = 2,
        SshPackets = 3,
        SshRaw = 4
    }

    public delegate void LogEventHandler(object sender, LogType type, string message);
    /// <summary>
    /// Returns LogOverwriteResponse. If a handler returns default(LogOverwriteResponse), the result
    /// is 0, which is neither Append nor Overwrite.
    /// </summary>
    public delegate LogOverwriteResponse LogOverwriteEventHandler(object sender);

    /// <summary>
    /// Numbering starts at 1, so 0 is not a defined member and Enum.IsDefined returns false for it.
    /// </summary>
    public enum LogOverwriteResponse
    {
        Append = 1,
        Overwrite = 2
    }

    public enum LogType
    {
        LOG_TYPE_COMMAND = 0,
        LOG_TYPE_REPLY = 1,
        LOG_TYPE_MESSAGE = 2,
        LOG_TYPE_VERBOSE = 3,
        LOG_TYPE_DEBUG = 4,
        LOG_TYPE_PRINT = 5,
        LOG_TYPE_AGENT_ACCESS = 6
    }

    /// <summary>
    /// Internal, with values 0 to 25 assigned consecutively. A new member would continue at 26
    /// unless an existing number is reused.
    /// </summary>
    enum MethodId
    {
        CALLBACK_NEED_STRING = 0,
        CALLBACK_RELEASE_STRING = 1,
        CALLBACK_NEED_VALUE = 2,
        CALLBACK_RESULT = 3,
        CALLBACK_DISCONNECTED = 4,
        CALLBACK_LOG = 5,
        CALLBACK_NEW_DATA = 6,
        CALLBACK_SSL_STACK_VERIFY = 7,
        CALLBACK_FILE_EXISTS = 8,
        CALLBACK_SSH_SERVER_AUTHENTICATION = 9,
        CALLBACK_SSL_CERTIFICATE_VERIFY = 10,
        CALLBACK_CONNECTED = 11,
        CALLBACK_TRANSFER_COMPLETED = 12,
        CALLBACK_PROGRESS_2 = 13,
        CALLBACK_BELL = 14,
        CALLBACK_ALT_SCREEN = 15,
        CALLBACK_NEW_RECORD_DATA = 16,
        CALLBACK_NEED_PLAY_DATA = 17,
        CALLBACK_CURRENT_SESSION_TIME = 18,
        CALLBACK_PAUSE_GET_SUPPORTED = 19,
        CALLBACK_SHOW_CURSOR = 20,
        CALLBACK_SSH_IS_SERVER_KNOWN = 21,
        CALLBACK_SEQUENCE_COMPLETE = 22,
        CALLBACK_SSH_INTERACTIVE = 23,
        CALLBACK_PLAYER_SIZE_CHANGE = 24,
        CALLBACK_RESET_STRING = 25
    }

    /// <summary>
    /// Compromise is 0 and is therefore the default. The IVT100Terminal property of this type is
    /// named MouseIsXterm.
    /// </summary>
    public enum MouseType
    {
        Compromise = 0,
        Xterm = 1,
        Windows = 2
    }

    /// <summary>
    /// Progress and size are ulong. Converting either to ITransferProgress's long in a checked
    /// context throws OverflowException above long.MaxValue.
    /// </summary>
    public delegate void MultiProgressEventHandler(object sender, IntPtr transferId, ulong progress, ulong size);

    /// <summary>
    /// Raw is 0, so default(NativeSshProtocol) is Raw, and Player is the highest value at 5.
    /// </summary>
    public enum NativeSshProtocol
    {
        Raw = 0,
        Telnet = 1,
        Rlogin = 2,
        Ssh = 3,
        Serial = 4,
        Player = 5
    }

    /// <summary>
    /// Both delegates return a value, so when an event of either type has several handlers, its
    /// caller sees only the last handler's result.
    /// </summary>
    public delegate SecretString NeedSecretStringHandler(object sender);
    public delegate string NeedStringHandler(object sender);

    /// <summary>
    /// Values run from 100 to 104, so default(NetworkFamilyHint) is 0, which matches no member.
    /// Enum.IsDefined returns false for it.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public enum NetworkFamilyHint
    {
        IPV_ANY = 100,
        PREFER_IPV4 = 101,
        PREFER_IPV6 = 102,
        FORCE_IPV4 = 103,
        FORCE_IPV6 = 104
    }

    public delegate void PlaySizeChangeHandler(object sender, int width, int height);

    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public enum ProxyResolveHint
    {
        PROXY_RESOLVE_ANY = 0,
        PROXY_RESOLVE_PREFER_LOCAL = 1,
        PROXY_RESOLVE_FORCE_LOCAL = 2,
        PROXY_RESOLVE_FORCE_REMOTE = 3
    }

    /// <summary>
    /// Two naming sets share numbers: None and PROXY_TYPE_NONE are both 0, Socks4 and
    /// PROXY_TYPE_SOCKS4 are both 1, and likewise for 3, 4 and 6. 2 and 5 exist only in the long
    /// set, and 7 only as Cmd. Because the values are duplicated, ToString on 4 may return either
    /// Http or PROXY_TYPE_HTTP, so code should compare values rather than names.
    /// </summary>
    [System.Reflection.Obfuscation]
    public enum ProxyType
    {
        PROXY_TYPE_NONE = 0,
        PROXY_TYPE_SOCKS4 = 1,
        PROXY_TYPE_SOCKS4A = 2,
        PROXY_TYPE_SOCKS5 = 3,
        PROXY_TYPE_HTTP = 4,
        PROXY_TYPE_SSH = 5,
        PROXY_TYPE_TELNET = 6,
        None = 0,
        Socks4 = 1,
        Socks5 = 3,
        Http = 4,
        Telnet = 6,
        Cmd = 7
    }

    /// <summary>
    /// Empty is 0, so an unset ResultType reads as Empty.
    /// </summary>
    public enum ResultType
    {
        Empty = 0,
        List = 1,
        Rename = 2,
        NewDir = 3,
        Delete = 4,
        Download = 5,
        Upload = 6,
        Move = 7,
        Copy = 8,
        IsConnected = 9,
        EmptyTrash = 10,
        Command = 11
    }

    /// <summary>
    /// A public struct with default sequential layout, so field order fixes each field's offset.
    /// Removing or reordering a field, Dummy included, moves every field after it. The date is
    /// stored as an Int16 year and SByte parts, and IsDirectory is a Byte rather than bool.
    /// </summary>
    public struct ScpItem
    {
        public IntPtr FileName;
        public long FileSize;
        public Int16 Year;
        public SByte Month;
        public SByte Day;
        public SByte Hour;
        public SByte Min;
        public SByte Sec;
        public Byte Dummy;
        public Byte IsDirectory;
    }

    public enum SerialFlowControl
    {
        None = 0,
        XonXoff = 1,
        RtsCts = 2,
        DsrDtr = 3,
    }

    public enum SerialParity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    public delegate void SessionTimeEventHandler(object sender, long time);

    public enum SetSmartCardCertificateMethod
    {
        CAPI = 0,
        PKCS = 1
    }

    /// <summary>
    /// Has the same fields in the same order as ScpItem, but it is internal.
    /// </summary>
    struct SftpItem
    {
        public IntPtr FileName;
        public long FileSize;
        public Int16 Year;
        public SByte Month;
        public SByte Day;
        public SByte Hour;
        public SByte Min;
        public SByte Sec;
        public Byte Dummy;
        public Byte IsDirectory;
    }

    /// <summary>
    /// Members are listed alphabetically and numbered 0 to 12 by position, so SIGKILL is 6 here.
    /// Casting a platform signal number such as 9 to this enum gives SIGSEGV.
    /// </summary>
    public enum Signal
    {
        SIGABRT = 0,
        SIGALRM = 1,
        SIGFPE = 2,
        SIGHUP = 3,
        SIGILL = 4,
        SIGINT = 5,
        SIGKILL = 6,
        SIGPIPE = 7,
        SIGQUIT = 8,
        SIGSEGV = 9,
        SIGTERM = 10,
        SIGUSR1 = 11,
        SIGUSR2 = 12
    }

    public delegate void SshInteractiveHandler(object sender, SshInteractive interactive);
    /// <summary>
    /// The handler receives host, port and key and answers with SshIsServerKnownResponse. An answer
    /// left at default is NOT_KNOWN, because that member is 0.
    /// </summary>
    public delegate SshIsServerKnownResponse SshIsServerKnownHandler(object sender, string host, int port, string key);

    public enum SshIsServerKnownResponse
    {
        NOT_KNOWN = 0,
        ACCEPTED = 1,
        DENIED = 2,
    }

    /// <summary>
    /// Internal. Unlike ISftpNative and IScpNative, its CreateContext takes another context pointer
    /// and a Byte log flag rather than a handle and callback.
    /// </summary>
    interface SshNative
    {
        void Abort(IntPtr context);
        short Connect(IntPtr context);
        IntPtr CreateContext(IntPtr terminalContext, Byte isLogToTerminal);
        void Disconnect(IntPtr context);
        void Release(IntPtr context);
    }

    public enum SshServerAuthenticationCode
    {
        SSH_SERVER_AUTHENTICATION_KEY_CHANGED = 1,
        SSH_SERVER_AUTHENTICATION_KEY_FOUND_OTHER = 2,
        SSH_SERVER_AUTHENTICATION_NOT_KNOWN = 3
    }

    public delegate SshServerAuthenticationResponse SshServerAuthenticationHandler(object sender, SshServerAuthenticationCode code, string fingerprint);

    /// <summary>
    /// Two name sets share 4, 5 and 6. For example, AuthorizeOneTime and
    /// SSH_SERVER_AUTHENTICATION_ONE_TIME are both 5, so comparisons must use values, and
    /// Enum.Parse accepts either name.
    /// </summary>
    public enum SshServerAuthenticationResponse
    {
        SSH_SERVER_AUTHENTICATION_ABORT = 4,
        SSH_SERVER_AUTHENTICATION_ONE_TIME = 5,
        SSH_SERVER_AUTHENTICATION_REMEMBER = 6,
        AuthorizeOneTime = 5,
        AuthorizeAndRemember = 6,
        CancelConnection = 4
    }

    public enum SslCertificateVerifyCode
    {
        SSL_CERTIFICATE_HOST_CHANGED = 1,
        SSL_CERTIFICATE_NOT_KNOWN = 2
    }

    public delegate SslCertificateVerifyResponse SslCertificateVerifyHandler(object sender, SslCertificateVerifyCode code, System.Security.Cryptography.X509Certificates.X509Certificate certificate);

    /// <summary>
    /// Uses the same 4 to 6 numbering as SshServerAuthenticationResponse, while
    /// SslCertificateVerifyCode uses 1 and 2.
    /// </summary>
    public enum SslCertificateVerifyResponse
    {
        SSL_CERTIFICATE_ABORT = 4,
        SSL_CERTIFICATE_ONE_TIME = 5,
        SSL_CERTIFICATE_REMEMBER = 6
    }

    /// <summary>
    /// Internal, starting at 1 with Trusted, so the default 0 is not a member.
    /// </summary>
    enum SslChainVerifyResponse
    {
        Trusted = 1,
        Expired = 2,
        WrongHost = 3,
        SelfSigned = 4,
        UntrustedRoot = 5,
        Revoked = 6,
        Untrusted = 7,
        Fail = 8,
        NotYetValid = 9
    }

    /// <summary>
    /// Internal, numbered 1 to 49 without gaps, so 0 is undefined and the next free value is 50.
    /// </summary>
    enum StringId
    {
        ID_STRING_USER = 1,
        ID_STRING_HOST = 2,
        ID_STRING_PASSWORD = 3,
        ID_STRING_ACCOUNT = 4,
        ID_STRING_PROXY_HOST = 5,
        ID_STRING_PROXY_USER = 6,
        ID_STRING_PROXY_PASSWORD = 7,
        ID_STRING_SSH_KEY_TEXT = 8,
        ID_STRING_SSH_KEY_PATH = 9,
        ID_STRING_SSH_KEY_PASSWORD = 10,
        ID_STRING_LOCAL_HOST = 11,
        ID_STRING_SSH_KNOWNHOSTS_PATH = 12,
        ID_STRING_SSL_CERTIFICATE_KNOWNHOSTS_PATH = 13,
        ID_STRING_DEBUG_LOG_PATH = 14,
        ID_STRING_WEBDAV_RESOURCE_PATH = 15,
        ID_STRING_CLIENT_ID = 16,
        ID_STRING_GD_AUTH_REDIRECT_URI = 17,
        ID_STRING_GD_AUTH_CODE = 18,
        ID_STRING_CLIENT_SECRET = 19,
        ID_STRING_GD_REFRESH_TOKEN = 20,
        ID_STRING_CODE_VERIFIER = 21,
        ID_STRING_PROXY_SSH_KEY_TEXT = 22,
        ID_STRING_PROXY_SSH_KEY_PATH = 23,
        ID_STRING_PROXY_SSH_KEY_PASSWORD = 24,
        ID_STRING_SSH_TUNNELS = 25,
        ID_STRING_TELNET_PROXY_CONNECT_COMMAND = 26,
        ID_STRING_PROXY_EXCLUSION = 27,
        ID_STRING_JUMP_HOST = 28,
        ID_STRING_JUMP_SSH_KEY_TEXT = 29,
        ID_STRING_JUMP_SSH_KEY_PATH = 30,
        ID_STRING_JUMP_SSH_KEY_PASSWORD = 31,
        ID_STRING_JUMP_USER = 32,
        ID_STRING_JUMP_PASSWORD = 33,
        ID_STRING_X11_AUTHENTICATION = 34,
        ID_STRING_X11_AUTHORITY_FILE = 35,
        ID_STRING_X11_DISPLAY = 36,
        ID_STRING_EXPECTED_PASSWORD_PROMPT = 37,
        ID_STRING_EXPECTED_USER_PROMPT = 38,
        ID_STRING_TERMINAL_TYPE = 39,
        ID_STRING_PING_TEXT = 40,
        ID_STRING_REMOTE_COMMAND = 41,
        ID_STRING_CODE_PAGE = 42,
        ID_STRING_GSSAPI_SERVER = 43,
        ID_STRING_KEX_ALGO_LIST = 44,
        ID_STRING_HOST_KEY_ALGO_LIST = 45,
        ID_STRING_CIPHER_ALGO_LIST = 46,
        ID_STRING_MAC_ALGO_LIST = 47,
        ID_STRING_SFTP_SERVER = 48,
        ID_STRING_PLAYBACK_PATH = 49,
    }

    /// <summary>
    /// Named positions, with SIZE at 16. TEXT_COLOR and TEXT_R share 4, followed by G and B at 5
    /// and 6. BACK_COLOR and BACK_R share 7, followed by 8 and 9. TEXT_HIGHLIGHT at 10 and
    /// BACK_HIGHLIGHT at 13 leave three positions each, ending at 15. Positions 2 and 3 have no
    /// name.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public static class TerminalAttribute
    {
        public const Int32 FLAGS = 0;
        public const Int32 COLOR_FLAGS = 1;
        public const Int32 TEXT_COLOR = 4;
        public const Int32 TEXT_R = 4;
        public const Int32 TEXT_G = 5;
        public const Int32 TEXT_B = 6;
        public const Int32 BACK_COLOR = 7;
        public const Int32 BACK_R = 7;
        public const Int32 BACK_G = 8;
        public const Int32 BACK_B = 9;
        public const Int32 TEXT_HIGHLIGHT = 10;
        public const Int32 BACK_HIGHLIGHT = 13;
        public const Int32 SIZE = 16;
    }

    /// <summary>
    /// Each constant is a distinct bit, together filling all eight bits of a Byte. For example,
    /// BOLD | INVERSE is 9, and all eight combined give 255.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public static class TerminalAttributeFlag
    {
        public const Byte BOLD = 1;
        public const Byte UNDERLINE = 2;
        public const Byte BLINK = 4;
        public const Byte INVERSE = 8;
        public const Byte SYNTAX_UNDERLINE = 16;
        public const Byte USE_TEXT_COLOR = 32;
        public const Byte USE_BACK_COLOR = 64;
        public const Byte USE_SYNTAX_COLOR = 128;
    }

    /// <summary>
    /// Four distinct bits using only the low four bits of a Byte, so combining all of them gives
    /// 15.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public static class TerminalColorFlag
    {
        public const Byte TRUE_TEXT_COLOR = 1;
        public const Byte TRUE_BACK_COLOR = 2;
        public const Byte TRUE_TEXT_HIGHLIGHT = 4;
        public const Byte TRUE_BACK_HIGHLIGHT = 8;
    }

    /// <summary>
    /// None is 0 and is the default value of TerminalError.
    /// </summary>
    [System.Reflection.Obfuscation]
    public enum TerminalError
    {
        None = 0,
        Fatal = 1,
        OutOfMemory = 2,
        Socket = 3,
        SocketLibrary = 4,
        Ssh = 5,
        Telnet = 6,
        Serial = 7
    }

    /// <summary>
    /// Internal, with three consecutive values from 0.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    enum TerminalEvent
    {
        MOUSE_DOWN = 0,
        MOUSE_UP = 1,
        MOUSE_DRAG = 2,
    }

    /// <summary>
    /// 4 is skipped. Function keys start at 100, so key Fn is 99 + n; for example, F5 is 104 and
    /// F12 is 111.
    /// </summary>
    [System.Reflection.Obfuscation]
    public enum TerminalKeys
    {
        TERMINAL_KEY_NORMAL = 0,
        TERMINAL_KEY_DELETE = 1,
        TERMINAL_KEY_ESCAPE = 2,
        TERMINAL_KEY_ENTER = 3,
        TERMINAL_KEY_UP = 5,
        TERMINAL_KEY_DOWN = 6,
        TERMINAL_KEY_RIGHT = 7,
        TERMINAL_KEY_LEFT = 8,
        TERMINAL_KEY_BACKSPACE = 9,
        TERMINAL_KEY_PAGEUP = 10,
        TERMINAL_KEY_PAGEDOWN = 11,
        TERMINAL_KEY_HOME = 12,
        TERMINAL_KEY_END = 13,
        TERMINAL_KEY_TAB = 14,
        TERMINAL_KEY_INSERT = 15,
        TERMINAL_KEY_NUM_LOCK = 16,
        TERMINAL_KEY_F1 = 100,
        TERMINAL_KEY_F2 = 101,
        TERMINAL_KEY_F3 = 102,
        TERMINAL_KEY_F4 = 103,
        TERMINAL_KEY_F5 = 104,
        TERMINAL_KEY_F6 = 105,
        TERMINAL_KEY_F7 = 106,
        TERMINAL_KEY_F8 = 107,
        TERMINAL_KEY_F9 = 108,
        TERMINAL_KEY_F10 = 109,
        TERMINAL_KEY_F11 = 110,
        TERMINAL_KEY_F12 = 111,
    }

    /// <summary>
    /// A [Flags] enum of separate bits, so CTRL | SHIFT is 5 and its ToString gives "CTRL, SHIFT".
    /// No member names 0, so an empty combination prints as "0".
    /// </summary>
    [Flags]
    [System.Reflection.Obfuscation]
    public enum TerminalModifier
    {
        CTRL = 1,
        ALT = 2,
        SHIFT = 4,
    }

    /// <summary>
    /// The text arrives as a pointer with a separate int size. The numeric-pad and control flags
    /// are Byte rather than bool, and keyCode is a plain int.
    /// </summary>
    [SuppressMessage("ReSharper", "ObfuscatedName")]
    [System.Reflection.Obfuscation]
    public delegate void TerminalSendEventHandler(IntPtr text, int textSize, Byte isNumPad, Byte isCtrl, int keyCode);

    /// <summary>
    /// NORMAL is 0, both the default of the enum and the default argument for every transferMode
    /// parameter above.
    /// </summary>
    public enum TransferMode
    {
        TRANSFER_MODE_NORMAL = 0,
        TRANSFER_MODE_DETECT_CONFLICTS = 1,
        TRANSFER_MODE_OVERWRITE = 2
    }

    /// <summary>
    /// Auto is 2 rather than 0, so a TriState left at its default means ForceOn.
    /// </summary>
    public enum TriState
    {
        ForceOn = 0,
        ForceOff = 1,
        Auto = 2
    }
}
