/*
 * Plays back a recorded terminal session through a native player and shows it through the
 * VT100Terminal base. Each instance creates a native terminal context in Initialize under a ushort
 * handle that indexes the static activeTerminals table. Native code calls the single static
 * OnCallbackFromNative with that handle, which finds the instance and then either answers at once
 * (strings, values) or queues UI work with BeginInvoke. Connect creates and turns on a player
 * context, and the native CALLBACK_CONNECTED and CALLBACK_DISCONNECTED events finish each state
 * change through OnConnected and OnDisconnected. Dispose releases both contexts and frees the
 * handle slot for reuse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Daldevel.Protocols
{
    public class PlayerTerminal : VT100Terminal
    {
        /// <summary>
        /// Maps native handles to instances: index i holds the terminal created with handle i, or
        /// null when that slot is free. Every access locks the list itself.
        /// </summary>
        static readonly List<PlayerTerminal> activeTerminals;

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable and is not
        /// collected while native code can still call it.
        /// </summary>
        static readonly CallbackFromNative onCallbackFromNative; 

        /// <summary>
        /// Handle the next Initialize will use; it always indexes a null slot in activeTerminals.
        /// Example: with [t0, t1, t2, null] it is 3; disposing t1 gives [t0, null, t2, null] and it
        /// becomes 1.
        /// </summary>
        static int freeHandle;

        bool disposed;

        /// <summary>
        /// Native player handle, non-zero from a successful Connect until OnDisconnected or Dispose
        /// releases it; PlayerMoveTo, PlayerStart and PlayerStop do nothing while it is zero.
        /// </summary>
        IntPtr playerContext;

        static PlayerTerminal()
        {
            onCallbackFromNative = OnCallbackFromNative;
            activeTerminals = new List<PlayerTerminal>();
            freeHandle = 0;
            // Seeds slot 0 as free, so the first terminal gets handle 0 and freeHandle points at a
            // null slot from the start.
            activeTerminals.Add(null);
        }

        public PlayerTerminal()
        {
            Initialize();
        }

        ~PlayerTerminal()
        {
            Dispose(false);
        }

        public override Tunnel[] DynamicTunnels
        {
            get;
            set;
        }

        public override Tunnel[] LocalTunnels
        {
            get;
            set;
        }

        /// <summary>
        /// Always reports Player; the setter ignores assignments.
        /// </summary>
        public override NativeSshProtocol Protocol
        {
            get
            {
                return NativeSshProtocol.Player;
            }
            set
            {

            }
        }

        public override Tunnel[] RemoteTunnels
        {
            get;
            set;
        }

        /// <summary>
        /// Reads a recording's metadata without needing an instance or context: the native call
        /// fills a SessionInfo, which is then copied into a managed Info.
        /// </summary>
        public static Info GetSessionInfo(string playPath)
        {
            if (String.IsNullOrEmpty(playPath))
            {
                throw new ArgumentException();
            }
            var info = new PlayerNativeAPI.SessionInfo();
            IntPtr utf8Path = DaldevelProtocolsHelper.NativeUtf8FromString(playPath);
            int result = PlayerNativeAPI.GetSessionInfo(utf8Path, info);
            // The UTF-8 copy is freed right after the call and before the result is checked, so
            // none of the exception paths below leaves it allocated.
            DaldevelProtocolsHelper.FreeNativeUtf8(utf8Path);
            // Negative results are CompletionCode values. The four file-related codes map to
            // matching System.IO or access exceptions, and any other negative code maps to a plain
            // Exception.
            if (result < 0)
            {
                CompletionCode completionCode = (CompletionCode)result;
                switch (completionCode)
                {
                    case CompletionCode.FAIL_FILE_CORRUPTED:
                        throw new System.IO.FileLoadException();
                    case CompletionCode.FAIL_PATH_DOES_NOT_EXIST:
                        throw new System.IO.FileNotFoundException();
                    case CompletionCode.FAIL_NAME_TOO_LONG:
                        throw new System.IO.PathTooLongException();
                    case CompletionCode.FAIL_PERMISSION_DENIED:
                        throw new System.UnauthorizedAccessException();
                }
                throw new Exception();
            }

            // Size is built as (columns, rows), so InitialSize.Width is a column count; the Max
            // and Min Width and Height values are likewise columns and rows.
            return new PlayerTerminal.Info
            {
                TotalTime = info.TotalTime,
                InitialSize = new Size(info.InitialColumnCount, info.InitialRowCount),
                MaxWidth = info.MaxColumnCount,
                MaxHeight = info.MaxRowCount,
                MinWidth = info.MinColumnCount,
                MinHeight = info.MinRowCount
            };
        }

        public override void ClearSmartCardCertificateInformation()
        {

        }

        /// <summary>
        /// Returns false if a player context already exists, if creating one fails, or if TurnOn
        /// reports an error. A true result only means Connecting; Connected is set later, when the
        /// native side raises CALLBACK_CONNECTED.
        /// </summary>
        public override bool Connect()
        {
            lock (this.Mutex)
            {
                if (this.playerContext != IntPtr.Zero)
                {
                    return false;
                }
                
                this.IsDisconnectedFired = false;
                // The player is bound to this instance's terminal context, so its callbacks come
                // back under this instance's handle; LogToTerminal is passed as 1 or 0.
                this.playerContext = PlayerNativeAPI.CreateContext(this.TerminalContext, (byte)(this.LogToTerminal ? 1 : 0));
                if (this.playerContext == IntPtr.Zero)
                {
                    return false;
                }
                // Colors and size are pushed to the native side before TurnOn, so playback starts
                // with the current settings.
                this.SyntaxColoring.ApplyChanges();
                this.ApplyColors();
                OnSizeChanged(new EventArgs());
                short num = PlayerNativeAPI.TurnOn(this.playerContext);
                // On failure the negative code is kept as DisconnectionReason, and the context is
                // released and zeroed so that a later Connect can try again.
                if (num < 0)
                {
                    this.DisconnectionReason = (CompletionCode)num;
                    PlayerNativeAPI.Release(this.playerContext);
                    this.playerContext = IntPtr.Zero;
                    return false;
                }
                this.LogStart();
                this.State = ConnectionState.Connecting;
                return true;
            }
        }

        /// <summary>
        /// With a live context, TurnOff only asks the native side to stop, and cleanup happens
        /// later in OnDisconnected. Without one, Disconnected is still raised, asynchronously on a
        /// thread pool thread through the delegate's BeginInvoke, so callers get the event even
        /// when nothing was playing.
        /// </summary>
        public override void Disconnect()
        {
            lock (this.Mutex)
            {
                if (this.playerContext != IntPtr.Zero)
                {
                    PlayerNativeAPI.TurnOff(this.playerContext);
                }
                else
                {
                    new Action(this.FireDisconnected).BeginInvoke(null, null);
                }
            }
        }

        public override void DisplaySmartCardCertificate()
        {

        }

        /// <summary>
        /// Seeks playback to the given time; does nothing when no player context exists.
        /// </summary>
        public override void PlayerMoveTo(long time)
        {
            if (this.playerContext == IntPtr.Zero)
            {
                return;
            }
            PlayerNativeAPI.MoveTo(this.playerContext, time);
        }

        public override byte[] PlayerRead()
        {
            return null;
        }

        public override void PlayerReset()
        {

        }

        public override void PlayerStart()
        {
            if (this.playerContext == IntPtr.Zero)
            {
                return;
            }
            PlayerNativeAPI.Start(this.playerContext);
        }

        public override void PlayerStop()
        {
            if (this.playerContext == IntPtr.Zero)
            {
                return;
            }
            PlayerNativeAPI.Stop(this.playerContext);
        }

        public override void PlayerWrite(byte[] data)
        {
            
        }

        public override void SendBreak()
        {

        }

        public override void SendSignal(Signal signal)
        {
            
        }

        public override void SetSmartCardCertificate(SetSmartCardCertificateMethod certificateType)
        {
            
        }


        public class Info
        {
            public long TotalTime
            {
                get;
                set;
            }

            public Size InitialSize
            {
                get;
                set;
            }

            public int MaxWidth
            {
                get;
                set;
            }

            public int MaxHeight
            {
                get;
                set;
            }

            public int MinWidth
            {
                get;
                set;
            }

            public int MinHeight
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Runs only once, guarded by disposed. The player context is turned off and released
        /// before the terminal context it was created from. The handle slot is cleared last, so
        /// callbacks raised during those releases still find this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            if (this.playerContext != IntPtr.Zero)
            {
                PlayerNativeAPI.TurnOff(this.playerContext);
                PlayerNativeAPI.Release(this.playerContext);
                this.playerContext = IntPtr.Zero;
            }
            if (this.TerminalContext != IntPtr.Zero)
            {
                TerminalNativeAPI.Release(this.TerminalContext);
                this.TerminalContext = IntPtr.Zero;
            }
            lock (PlayerTerminal.activeTerminals)
            {
                // After the slot is cleared, freeHandle moves to the lowest free slot, which can
                // be lower than its previous value.
                int num = PlayerTerminal.activeTerminals.IndexOf(this);
                if (num >= 0)
                {
                    PlayerTerminal.activeTerminals[num] = null;
                    freeHandle = activeTerminals.IndexOf(null);
                }
            }
            this.disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Entry point for every native callback, called on a native thread. handle selects the
        /// instance and method selects the event; p carries either a value or a pointer, depending
        /// on the event. Unknown or freed handles get 0.
        /// </summary>
        static long OnCallbackFromNative(ushort handle, ushort method, long p)
        {
            PlayerTerminal player;

            lock (activeTerminals)
            {
                player = activeTerminals[handle];
            }

            if (player == null)
            {
                return 0L;
            }

            if ((MethodId)method != MethodId.CALLBACK_NEW_DATA)
            {
                lock (activeTerminals)
                {
                    player = activeTerminals[handle];
                }
                if (player == null)
                {
                    return 0L;
                }
            }

            // Exceptions are recorded on the instance and 0 is returned, so none of them
            // propagates back into the native caller.
            try
            {
                switch ((MethodId)method)
                {
                    // Requests return their answer straight to native code. Events either update
                    // state inline or queue work with BeginInvoke, so handlers run on the
                    // instance's thread rather than on the native callback thread.
                    case MethodId.CALLBACK_NEED_STRING:
                        return (long)player.OnNeedString((ushort)p);
                    case MethodId.CALLBACK_RELEASE_STRING:
                        player.OnReleaseString((IntPtr)p);
                        break;
                    case MethodId.CALLBACK_NEED_VALUE:
                        return player.OnNeedValue((ushort)p);
                    case MethodId.CALLBACK_RESULT:
                        player.DisconnectionReason = (CompletionCode)((int)p);
                        break;
                    case MethodId.CALLBACK_NEW_DATA:
                        // Until the session is Connected, new data also makes the cursor visible.
                        player.BeginInvoke(new MethodInvoker(() =>
                           {
                               if (player.State != ConnectionState.Connected)
                               {
                                   player.CursorVisible = true;
                               }
                               player.OnNewData();
                           }));
                        break;
                    case MethodId.CALLBACK_DISCONNECTED:
                        player.BeginInvoke(new MethodInvoker(() => player.OnDisconnected()));
                        break;
                    case MethodId.CALLBACK_LOG:
                        {
                            // The struct and its text are copied now, before queuing, so the
                            // queued call uses managed copies rather than the pointer p.
                            var args = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsLog));
                            var text = DaldevelProtocolsHelper.StringFromNativeUtf8(args.Text);
                            player.BeginInvoke(new MethodInvoker(() => player.OnLog(args.Type, text)));
                        }
                        break;
                    case MethodId.CALLBACK_CONNECTED:
                        player.BeginInvoke(new MethodInvoker(() => player.OnConnected()));
                        break;
                    case MethodId.CALLBACK_BELL:
                        player.BeginInvoke(new MethodInvoker(() => player.OnBell()));
                        break;
                    case MethodId.CALLBACK_ALT_SCREEN:
                        // The flag is set at once and a redraw is queued.
                        player.IsAltScreen = p != 0L;
                        player.BeginInvoke(new MethodInvoker(() => player.OnNewData()));
                        break;
                    case MethodId.CALLBACK_SHOW_CURSOR:
                        player.CursorVisible = p != 0L;
                        break;
                    case MethodId.CALLBACK_CURRENT_SESSION_TIME:
                        player.FireCurrentPlayTime(p);
                        break;
                    case MethodId.CALLBACK_PLAYER_SIZE_CHANGE:
                        {
                            // p points to a width and height struct, which is read before the
                            // size-change event fires.
                            var args = (CallbackArgsPlayerSizeChange)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsPlayerSizeChange));
                            player.FirePlaySizeChange(args.width, args.height);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                player.RecordCallbackException(ex);
            }

            return 0L;
        }

        /// <summary>
        /// Registers this instance under freeHandle. If CreateContext fails, OutOfMemoryException
        /// is thrown before the slot is taken, so the table is unchanged.
        /// </summary>
        void Initialize()
        {
            lock (PlayerTerminal.activeTerminals)
            {
                this.TerminalContext = TerminalNativeAPI.CreateContext((ushort)freeHandle, PlayerTerminal.onCallbackFromNative);
                if (this.TerminalContext == IntPtr.Zero)
                {
                    throw new OutOfMemoryException();
                }
                PlayerTerminal.activeTerminals[freeHandle] = this;
                
                // Looks for the next free slot; when none is left, the table grows by one null
                // entry. Example: from [t0] with no null, freeHandle becomes 1 and the table
                // becomes [t0, null].
                freeHandle = activeTerminals.IndexOf(null);
                if (freeHandle < 0)
                {
                    freeHandle = activeTerminals.Count;
                    activeTerminals.Add(null);
                }
            }
            // Runs outside the lock, since it only touches this instance's own context.
            this.SyntaxColoring.Context = TerminalNativeAPI.GetSyntaxColoringContext(this.TerminalContext);
            this.AddressFamily = AddressFamily.Unspec;
        }

        /// <summary>
        /// Queued after CALLBACK_CONNECTED. The total time is read before the state changes to
        /// Connected, so handlers of the connected event can already use PlayerTotalTime.
        /// </summary>
        void OnConnected()
        {
            PlayerTotalTime = PlayerNativeAPI.GetTotalTime(playerContext);
            this.State = ConnectionState.Connected;
            this.FireConnected();
        }

        /// <summary>
        /// Queued after CALLBACK_DISCONNECTED. Releasing and zeroing the player context lets
        /// Connect start a new session; the terminal context is left in place.
        /// </summary>
        void OnDisconnected()
        {
            PlayerNativeAPI.Release(this.playerContext);
            this.playerContext = IntPtr.Zero;
            this.State = ConnectionState.Disconnected;
            this.State = ConnectionState.Disconnected;
            this.LogEnd();
            this.FireDisconnected();
        }

        /// <summary>
        /// Only the playback path is supplied, as a newly allocated native UTF-8 string; any other
        /// id gets IntPtr.Zero.
        /// </summary>
        IntPtr OnNeedString(ushort stringId)
        {
            if ((StringId)stringId == StringId.ID_STRING_PLAYBACK_PATH)
            {
                return DaldevelProtocolsHelper.NativeUtf8FromString(this.PlaybackPath);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Both virtual line settings are reported as on, since Convert.ToByte(true) is 1; unknown
        /// ids get 0.
        /// </summary>
        long OnNeedValue(ushort valueId)
        {
            switch ((ValueId)valueId)
            {
                case ValueId.ID_VALUE_TERMINAL_VIRTUAL_LINE_END:
                    return (long)(Convert.ToByte(true));
                case ValueId.ID_VALUE_TERMINAL_VIRTUAL_LINE_WRAP:
                    return (long)(Convert.ToByte(true));
                case ValueId.ID_VALUE_TERMINAL_LINE_COUNT_MAX:
                    return this.ScrollbackLines;
                case ValueId.ID_VALUE_VERBOSE_LEVEL:
                    return (long)this.VerboseLevel;
                case ValueId.ID_VALUE_PLAYER_MAX_IDLE:
                    return (long)this.PlayerMaxIdle;
            }
            return 0L;
        }

    }
}
