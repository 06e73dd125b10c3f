/*
 * Drives a remote-desktop session through a native VNC library set to its ARD connection mode.
 * InitializeCore creates a native context, registers it in a static map from context to session,
 * pushes the settings and hooks static callbacks; ConnectCore connects and sizes the renderer;
 * StartCore launches a background thread that waits on the context, resizes the renderer after
 * display changes, hands over the render buffer and watches for disconnection. The native
 * callbacks find their session through the map to replace the display list, invalidate screen
 * regions and raise clipboard events. Mouse and key input reach the native side only while the
 * state lies strictly between Connecting and Closing and the session is not view-only.
 */
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Extensions;
using Daldevel.Launcher.Input;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Native.FreeVnc;
using Daldevel.Launcher.Rendering;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Daldevel.Launcher.Sessions.FreeArd
{
    [SessionType(SessionType.Ard)]
    public class FreeArdSession : InternalSession, IRenderedSession, IMouseSession, ICursorSession, ISymKeySession, IDisplaySession, IClipboardSession
    {
        /*───────────────────────── Events ─────────────────────────*/

        public event RenderedSessionDisconnectionEventHandler OnRenderedSessionDisconnection;

        public event ClipboardTextUpdateEventHandler OnClipboardTextUpdate;
        public event DisplayChangedEventHandler OnDisplayChanged;
        public event DisplaysChangedEventHandler OnDisplaysChanged;
        public event CursorChangedEventHandler OnCursorChanged;

        /*───────────────────────── Properties ─────────────────────────*/

        public int ContainerHeight { get; set; }

        public int ContainerWidth { get; set; }

        /// <summary>
        /// The setter is private and only OnDisplayInfo2Callback calls it; besides raising
        /// OnDisplaysChanged it sets needsResize, so the update thread resizes the renderer on its
        /// next pass.
        /// </summary>
        public SessionDisplay[] Displays
        {
            get => displays;
            private set
            {
                displays = value;
                OnDisplaysChanged?.Invoke(this, value);
                needsResize = true;
            }
        }

        public bool ViewOnly => Settings.ViewOnly;
        public IRenderer Renderer { get; set; }

        /// <summary>
        /// With three displays, setting 5 stores 2 and setting -4 stores 0. Only a non-negative
        /// index is sent to the native side, while listeners get null when nothing is selected.
        /// </summary>
        public int SelectedDisplayIndex
        {
            get => selectedDisplayIndex;
            set
            {
                // Clamps to the valid range. With no displays the upper bound is -1, so the index
                // becomes -1 and no display is selected on the native side.
                selectedDisplayIndex = Math.Min(Math.Max(0, value), (displays?.Length ?? 0) - 1);

                if (selectedDisplayIndex >= 0)
                {
                    NativeFreeVnc.SetArdDisplay(context, displays[selectedDisplayIndex].DisplayId);
                }
                OnDisplayChanged?.Invoke(this, selectedDisplayIndex < 0 ? null : displays[selectedDisplayIndex]);
            }
        }

        public override SessionSettings SessionSettings => Settings;

        public ArdSettings Settings { get; }

        protected FreeArdSession(ArdSettings settings) : base(settings) => Settings = settings;

        /// <summary>
        /// The mask is built from the whole held-button state in buttons, so a press and a release
        /// both send the set of buttons held at that moment.
        /// </summary>
        public bool HandleMouseDown(MouseButtons buttons, MouseButtons button, int x, int y)
            => SendMouseEvent(GetMouseMask(buttons), x, y);

        public bool HandleMouseMove(MouseButtons buttons, int x, int y) => SendMouseEvent(GetMouseMask(buttons), x, y);

        /// <summary>
        /// Only the sign of delta matters: positive sets the wheel-up bit, negative the wheel-down
        /// bit, and each call sends one event whatever the magnitude.
        /// </summary>
        public bool HandleMouseScroll(MouseButtons buttons, int x, int y, int delta)
            => SendMouseEvent(GetMouseMask(buttons, delta), x, y);

        public bool HandleMouseUp(MouseButtons buttons, MouseButtons button, int x, int y)
            => SendMouseEvent(GetMouseMask(buttons), x, y);

        /// <summary>
        /// Returns false without sending when there is no context, the session is view-only or it
        /// is not running; otherwise the key symbol is sent with the down flag set.
        /// </summary>
        public bool HandleSymKeyDown(uint symKey)
        {
            if (context == IntPtr.Zero || ViewOnly || !Running()) return false;

            NativeFreeVnc.SendKeyboardInput(context, 0, symKey, true);

            return true;
        }

        public bool HandleSymKeyUp(uint symKey)
        {
            if (context == IntPtr.Zero || ViewOnly || !Running()) return false;

            NativeFreeVnc.SendKeyboardInput(context, 0, symKey, false);

            return true;
        }

        /// <summary>
        /// The text is sent as UTF-8 bytes, and the length passed is the byte count, not the
        /// character count. The array is pinned with fixed so its address stays put for the
        /// duration of the native call. Null or empty text sends nothing.
        /// </summary>
        public unsafe void UpdateClipboardText(string text)
        {
            if (string.IsNullOrEmpty(text) || !Running()) return;

            var bytes = Encoding.UTF8.GetBytes(text);

            fixed (byte* bytesPtr = bytes)
            {
                NativeFreeVnc.SendClipboard(context, new IntPtr(bytesPtr), bytes.Length);
            }
        }

        /// <summary>
        /// A negative result sets connectionFailed, which makes UninitializeCore skip the native
        /// teardown, and the error carries the host name and the native code. On success the
        /// renderer is sized to the server framebuffer before the base class continues.
        /// </summary>
        protected override Result ConnectCore()
        {
            var connectResult = NativeFreeVnc.Connect(context);

            if (connectResult < 0)
            {
                connectionFailed = true;
                return Result.FromError(MsgResources.ConnectionFailed, string.Format(MsgResources.UnableToConnectToHostX, Settings.Hostname), connectResult);
            }

            connectionFailed = false;
            Renderer.Resize((int)NativeFreeVnc.GetServerWidth(context), (int)NativeFreeVnc.GetServerHeight(context));
            return base.ConnectCore();
        }

        protected override Result InitializeCore()
        {
            // Null host name, user name or password become empty strings before reaching native
            // code. The context is added to the map before any callback is registered, so
            // callbacks can already find this session.
            context = NativeFreeVnc.CreateContext(Settings.Hostname ?? string.Empty, Settings.Port, Settings.Username ?? string.Empty, SecureStringHelper.ToString(Settings.Password) ?? string.Empty);
            contexts.Add(context, this);

            // H264 is replaced with Raw in the settings object itself, so the change stays visible
            // to anything reading Settings afterwards.
            if (Settings.Encoding == VncEncoding.H264)
            {
                Settings.Encoding = VncEncoding.Raw;
            }

            NativeFreeVnc.SetSecurityType(context, (uint)Settings.AuthenticationType);
            NativeFreeVnc.SetQualityMode(context, (uint)Settings.Quality);
            NativeFreeVnc.SetPreferredEncoding(context, (uint)Settings.Encoding);
            NativeFreeVnc.SetSessionSelectRequestType(context, (uint)Settings.SessionRequestType);
            NativeFreeVnc.SetConnectionMode(context, (byte)FreeVncConnectionMode.Ard);
            NativeFreeVnc.SetOnDisplayInfo(context, displayInfo2Callback);
            NativeFreeVnc.SetOnRegionUpdated(context, regionUpdatedCallback);
            NativeFreeVnc.SetOnServerClipboard(context, serverClipboardCallback);
            // Server clipboard and cut-text notifications share one handler, since both deliver a
            // UTF-8 byte buffer.
            NativeFreeVnc.SetOnVncServerCutText(context, serverClipboardCallback);

            return base.InitializeCore();
        }

        protected override Result StartCore()
        {
            // The error branch is taken only if StartUpdateThread returns false; the base start
            // runs after the thread is running.
            if (!StartUpdateThread())
            {
                return Result.FromError("FreeArdSession start failed", "Could not start update thread", 0);
            }

            return base.StartCore();
        }

        /// <summary>
        /// Order matters here: the framebuffer update request with false goes first, then the wait
        /// for updateThreadFinishedEvent, which the update thread sets in its finally block. Only
        /// after that are the callbacks cleared and the context disconnected. The context leaves
        /// the map even after a failed connect, so any later callback for it just logs a warning.
        /// </summary>
        protected override Result UninitializeCore()
        {
            if (!connectionFailed)
            {
                NativeFreeVnc.RequestFrameBufferUpdate(context, false);
                updateThreadFinishedEvent.WaitOne();
                NativeFreeVnc.SetOnDisplayInfo(context, null);
                NativeFreeVnc.SetOnServerClipboard(context, null);
                NativeFreeVnc.SetOnVncDisplayChange(context, null);
                NativeFreeVnc.SetOnVncServerCutText(context, null);
                NativeFreeVnc.SetOnRegionUpdated(context, null);
                NativeFreeVnc.Disconnect(context);
            }

            contexts.Remove(context);
            return base.UninitializeCore();
        }

        /// <summary>
        /// Converts the native display records into SessionDisplay values and returns the chosen
        /// display's id to the native side, or 0 when there are none.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeVnc.DisplayInfo2Callback))]
        private static uint OnDisplayInfo2Callback(IntPtr context, IntPtr updateRect, ref FreeVncDisplayInfo2 displayInfo2)
        {
            if (!contexts.TryGetValue(context, out var session))
            {
                LogInvalidContext(context);
                return 0;
            }

            // The count is clamped between 0 and the array length: numberOfDisplays 4 with an
            // array of two gives 2, and a null array gives 0.
            var count = (int)Math.Min(Math.Max(0L, (long)displayInfo2.numberOfDisplays), displayInfo2.displays?.Length ?? 0);
            var sessionDisplays = displayInfo2.displays.SubArray(0, count).Select(d => new SessionDisplay(d.DisplayID, d.DisplayLeft, d.DisplayTop, d.Width, d.Height, (float)d.DisplayScaleFactor, d.IsPrimary)).ToArray();
            session.Displays = sessionDisplays;

            if (sessionDisplays.Length == 0)
            {
                return 0;
            }

            // This writes the field rather than the property, so neither SetArdDisplay nor
            // OnDisplayChanged fires here. A stored index of 3 with two displays becomes 1.
            var index = Math.Min(Math.Max(0, session.selectedDisplayIndex), sessionDisplays.Length - 1);
            session.selectedDisplayIndex = index;

            return sessionDisplays[index].DisplayId;
        }

        [MonoPInvokeCallback(typeof(NativeFreeVnc.ServerClipboardCallback))]
        private static void OnServerClipboardCallback(IntPtr context, IntPtr ptr, int length)
        {
            if (!contexts.TryGetValue(context, out var session))
            {
                LogInvalidContext(context);
                return;
            }

            // Copies length bytes out of native memory before decoding, so the event handler
            // receives an ordinary managed string.
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            var text = Encoding.UTF8.GetString(bytes);
            session.OnClipboardTextUpdate?.Invoke(session, text);
        }

        [MonoPInvokeCallback(typeof(NativeFreeVnc.RegionUpdatedCallback))]
        private static void OnRegionUpdatedCallback(IntPtr context, int x, int y, int width, int height)
        {
            if (!contexts.TryGetValue(context, out var session))
            {
                LogInvalidContext(context);
                return;
            }

            // Marks only the updated rectangle for redraw in the renderer.
            session.Renderer.Invalidate(x, y, width, height);
        }

        /// <summary>
        /// Example: Left and Middle held with scroll -120 gives ArdMouseLeft | ArdMouseMiddle |
        /// MouseWheelDown.
        /// </summary>
        private byte GetMouseMask(MouseButtons buttons, int scroll = 0)
        {
            byte mask = 0;

            if (buttons.HasFlag(MouseButtons.Left))
            {
                mask |= NativeFreeVnc.ArdMouseLeft;
            }
            if (buttons.HasFlag(MouseButtons.Right))
            {
                mask |= NativeFreeVnc.ArdMouseRight;
            }
            if (buttons.HasFlag(MouseButtons.Middle))
            {
                mask |= NativeFreeVnc.ArdMouseMiddle;
            }

            if (scroll > 0)
            {
                mask |= NativeFreeVnc.MouseWheelUp;
            }
            else if (scroll < 0)
            {
                mask |= NativeFreeVnc.MouseWheelDown;
            }

            return mask;
        }

        /// <summary>
        /// Input is accepted only while the state is after Connecting and before Closing.
        /// </summary>
        private bool Running() => State > SessionState.Connecting && State < SessionState.Closing;

        /// <summary>
        /// Coordinates are divided by the selected display's scale, so x 300 at scale 1.5 sends
        /// 200; the cast to ushort drops the fraction. The scale stays 1 when the index does not
        /// point into the current list.
        /// </summary>
        private bool SendMouseEvent(byte mask, int x, int y)
        {
            if (context == IntPtr.Zero || ViewOnly || !Running()) return false;

            float scale = 1.0f;

            // Local copies give the bounds check and the read a consistent snapshot of the list
            // and the index.
            var currentDisplays = Displays;
            var currentIndex = SelectedDisplayIndex;

            if (currentIndex > -1 && currentDisplays != null && currentIndex < currentDisplays.Length)
            {
                scale = currentDisplays[currentIndex].Scale;
            }

            NativeFreeVnc.SendMouseInput(context, mask, (ushort)(x / scale), (ushort)(y / scale));

            return true;
        }

        /// <summary>
        /// A background thread does not keep the process alive, and its name carries the host name
        /// for debugging.
        /// </summary>
        private bool StartUpdateThread()
        {
            updateThread = new Thread(UpdateThreadMain)
            {
                Name = Settings.Hostname + " update thread",
                Priority = ThreadPriority.Highest,
                IsBackground = true,
            };

            updateThread.Start();
            return true;
        }

        /// <summary>
        /// Each pass blocks on the native context, then checks Running again because the state may
        /// change during the wait. Exceptions are logged, and the finally block sets
        /// updateThreadFinishedEvent on every exit so the wait in UninitializeCore can return.
        /// </summary>
        private void UpdateThreadMain()
        {
            try
            {
                while (Running())
                {
                    NativeFreeVnc.WaitForSingleObject(context);

                    if (Running())
                    {
                        if (needsResize)
                        {
                            // The flag is cleared before resizing, so a display change that
                            // arrives during Resize sets it again and is not lost.
                            needsResize = false;
                            Renderer.Resize((int)NativeFreeVnc.GetServerWidth(context), (int)NativeFreeVnc.GetServerHeight(context));
                        }

                        NativeFreeVnc.SetDisplayBuffer(context, Renderer.Buffer);

                        // A negative result is treated as a disconnection; handlers of
                        // OnRenderedSessionDisconnection decide through CloseSession whether the
                        // session also closes.
                        if (NativeFreeVnc.CheckEventHandles(context) < 0)
                        {
                            var args = new DisconnectedEventArgs();
                            OnRenderedSessionDisconnection?.Invoke(args);
                            // If no handler sets CloseSession, the thread simply stops without
                            // closing the session.
                            if (!args.CloseSession) break;
                            // On another task: teardown waits for this thread to end.
                            System.Threading.Tasks.Task.Run(() => Close());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherApp.Current.Get<LogManager>().LogException(ex, true);
            }
            finally
            {
                updateThreadFinishedEvent.Set();
            }
        }

        /// <summary>
        /// Member name, file path and line number are filled in at the call site, so the warning
        /// points to the callback that got an unknown context.
        /// </summary>
        private static void LogInvalidContext(IntPtr context, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            LauncherApp.Current.Get<LogManager>().LogWarning($"Invalid context ({context})", memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Static delegate fields stay reachable for the life of the type, so the garbage collector
        /// cannot reclaim delegates whose pointers native code still holds.
        /// </summary>
        private static readonly NativeFreeVnc.DisplayInfo2Callback displayInfo2Callback = OnDisplayInfo2Callback;
        private static readonly NativeFreeVnc.RegionUpdatedCallback regionUpdatedCallback = OnRegionUpdatedCallback;
        private static readonly NativeFreeVnc.ServerClipboardCallback serverClipboardCallback = OnServerClipboardCallback;
        /// <summary>
        /// Shared by all sessions; the static callbacks use it to map a native context pointer back
        /// to the session that owns it.
        /// </summary>
        private static readonly NativeContextDictionary<FreeArdSession> contexts = new NativeContextDictionary<FreeArdSession>();

        /// <summary>
        /// IntPtr.Zero until InitializeCore runs, which the input methods check before sending.
        /// </summary>
        private IntPtr context;
        private SessionDisplay[] displays;
        private int selectedDisplayIndex;
        private Thread updateThread;
        private readonly AutoResetEvent updateThreadFinishedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by ConnectCore on failure; UninitializeCore then skips the thread wait and the
        /// native disconnect.
        /// </summary>
        private bool connectionFailed;
        /// <summary>
        /// Set when the display list changes and cleared by the update thread before it resizes the
        /// renderer.
        /// </summary>
        private bool needsResize;
    }
}
