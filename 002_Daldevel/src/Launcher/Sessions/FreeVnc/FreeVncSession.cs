/*
 * Runs a VNC session on a native context handle. InitializeCore creates the context, registers it
 * for the static callbacks and configures it; ConnectCore connects and sizes the renderer;
 * StartCore starts a background thread that pumps native events into the renderer's buffer.
 * UninitializeCore reverses this: it stops updates, waits for that thread, clears callbacks and
 * disconnects, then unregisters the context. Mouse and keyboard input are sent only while a
 * context exists, the session is running and it is not view-only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Input;
using Daldevel.Launcher.Native.FreeVnc;
using Daldevel.Launcher.Rendering;

namespace Daldevel.Launcher.Sessions.FreeVnc
{
    [SessionType(SessionType.FreeVnc)]
    public partial class FreeVncSession : InternalSession, IRenderedSession, IMouseSession, ICursorSession, ISymKeySession, IDisplaySession, IClipboardSession, IMultiPlatformSession, ISendCtrlAltDeleteSession
    {
        protected FreeVncSession(VncSettings settings) : base(settings)
        {
            Settings = settings;
        }
        
        /// <summary>
        /// Keysym values that SendCtrlAltDelete passes to SendKeyboardInput.
        /// </summary>
        private const uint Delete = 0xFFFF;
        private const uint LControlKey = 0xffe3;
        private const uint LAlt = 0xffe9;
        
        /// <summary>
        /// Set by the update thread as it exits; UninitializeCore blocks on it before tearing down
        /// the native context.
        /// </summary>
        private readonly AutoResetEvent updateThreadFinishedEvent = new AutoResetEvent(false);
        private nint context;
        private SessionDisplay[] displays;
        private int selectedDisplayIndex;
        private Thread updateThread;
        /// <summary>
        /// Starts true, so UninitializeCore skips native disconnect work unless ConnectCore
        /// actually succeeded.
        /// </summary>
        private bool connectionFailed = true;
        
        public event RenderedSessionDisconnectionEventHandler OnRenderedSessionDisconnection;
        public event ClipboardTextUpdateEventHandler OnClipboardTextUpdate;
        public event DisplayChangedEventHandler OnDisplayChanged;
        public event DisplaysChangedEventHandler OnDisplaysChanged;
        public event CursorChangedEventHandler OnCursorChanged;
        
        public int ContainerHeight { get; set; }
        public int ContainerWidth { get; set; }

        public SessionDisplay[] Displays
        {
            get => displays;
            private set
            {
                displays = value;
                OnDisplaysChanged?.Invoke(this, value);
            }
        }

        public bool ViewOnly => Settings.ViewOnly;

        public IRenderer Renderer { get; set; }
        
        public int SelectedDisplayIndex
        {
            get => selectedDisplayIndex;
            set
            {
                // Clamps the index into the display range. If there are no displays the result is
                // -1 and listeners get null.
                selectedDisplayIndex = Math.Min(Math.Max(0, value), (displays?.Length ?? 0) - 1);
                OnDisplayChanged?.Invoke(this, selectedDisplayIndex < 0 ? null : displays[selectedDisplayIndex]);
            }
        }

        public override SessionSettings SessionSettings => Settings;
        
        public VncSettings Settings { get; }

        public SessionPlatform SessionPlatform
        {
            // Asks the native context on each read, so the answer reflects the connected server.
            get => NativeFreeVnc.IsAppleRemoteDesktop(context) ? SessionPlatform.MacOS : SessionPlatform.Windows;
        }

        public bool CanSendCtrlAltDelete => SessionPlatform == SessionPlatform.Windows;

        /// <summary>
        /// Builds the mask from the whole set of held buttons, because each VNC pointer event
        /// carries the full button state.
        /// </summary>
        public bool HandleMouseDown(MouseButtons buttons, MouseButtons button, int x, int y)
        {
            return SendMouseEvent(GetMouseMask(buttons), x, y);
        }
        
        public bool HandleMouseMove(MouseButtons buttons, int x, int y)
        {
            return SendMouseEvent(GetMouseMask(buttons), x, y);
        }

        public bool HandleMouseScroll(MouseButtons buttons, int x, int y, int delta)
        {
            // Only the sign of `delta` matters: positive sets the wheel-up bit and negative sets
            // the wheel-down bit.
            return SendMouseEvent(GetMouseMask(buttons, delta), x, y);
        }

        public bool HandleMouseUp(MouseButtons buttons, MouseButtons button, int x, int y)
        {
            return SendMouseEvent(GetMouseMask(buttons), x, y);
        }

        public bool HandleSymKeyDown(uint symKey)
        {
            // Returns false without sending when there is no context, input is disabled, or the
            // session is not running.
            if (context == IntPtr.Zero || ViewOnly || !Running())
                return false;

            NativeFreeVnc.SendKeyboardInput(context, 0x0, symKey, true);
            return true;
        }

        public bool HandleSymKeyUp(uint symKey)
        {
            if (context == IntPtr.Zero || ViewOnly || !Running())
                return false;

            NativeFreeVnc.SendKeyboardInput(context, 0x0, symKey, false);
            return true;
        }

        public void SendCtrlAltDelete()
        {
            // Presses Ctrl, Alt and Delete, then releases them in reverse order.
            NativeFreeVnc.SendKeyboardInput(context, 0x0, LControlKey, true);
            NativeFreeVnc.SendKeyboardInput(context, 0x0, LAlt, true);
            NativeFreeVnc.SendKeyboardInput(context, 0x0, Delete, true);
            NativeFreeVnc.SendKeyboardInput(context, 0x0, Delete, false);        
            NativeFreeVnc.SendKeyboardInput(context, 0x0, LAlt, false);
            NativeFreeVnc.SendKeyboardInput(context, 0x0, LControlKey, false);
        }

        public unsafe void UpdateClipboardText(string text)
        {
            // Null or empty text sends nothing.
            if (string.IsNullOrEmpty(text))
                return;
            if (!Running())
                return;

            var data = Encoding.UTF8.GetBytes(text);
            
            // Pins the byte array so the pointer stays valid for the whole native call.
            fixed (byte* ptr = data)
            {
                NativeFreeVnc.SendClipboard(context, new IntPtr(ptr), data.Length);
            }
        }

        protected override Misc.Result ConnectCore()
        {
            var res = NativeFreeVnc.Connect(context);

            // A negative native result means failure; the code itself is attached to the error.
            if (res < 0)
            {
                connectionFailed = true;
                return Misc.Result.FromError(MsgResources.ConnectionFailed, string.Format(MsgResources.UnableToConnectToHostX, Settings.Hostname), res);
            }

            connectionFailed = false;
            // Sizes the renderer to the server framebuffer before the base class completes the
            // connection.
            Renderer.Resize((int) NativeFreeVnc.GetServerWidth(context), (int) NativeFreeVnc.GetServerHeight(context));
            return base.ConnectCore();
        }

        /// <summary>
        /// Example: Left and Right held with scroll 120 gives VncMouseLeft | VncMouseRight |
        /// MouseWheelUp; scroll 0 adds no wheel bit.
        /// </summary>
        protected virtual byte GetMouseMask(MouseButtons buttons, int scroll = 0)
        {
            byte mask = 0;

            if (buttons.HasFlag(MouseButtons.Left))
                mask |= NativeFreeVnc.VncMouseLeft;
            if (buttons.HasFlag(MouseButtons.Right))
                mask |= NativeFreeVnc.VncMouseRight;
            if (buttons.HasFlag(MouseButtons.Middle))
                mask |= NativeFreeVnc.VncMouseMiddle;

            if (scroll > 0)
                mask |= NativeFreeVnc.MouseWheelUp;
            else if (scroll < 0)
                mask |= NativeFreeVnc.MouseWheelDown;

            return mask;
        }

        protected override Misc.Result UninitializeCore()
        {
            if (!connectionFailed)
            {
                // Stops update requests, then waits for the update thread, so the callbacks are
                // cleared and the connection closed only after that thread no longer uses the
                // context.
                NativeFreeVnc.RequestFrameBufferUpdate(context, false);
                updateThreadFinishedEvent.WaitOne();
                NativeFreeVnc.SetOnDisplayInfo(context, null);
                NativeFreeVnc.SetOnServerClipboard(context, null);
                NativeFreeVnc.SetOnVncDisplayChange(context, null);
                NativeFreeVnc.SetOnVncServerCutText(context, null);
                NativeFreeVnc.SetOnRegionUpdated(context, null);
                NativeFreeVnc.Disconnect(context);
            }

            // Runs even after a failed connection, because InitializeCore always registered the
            // context; later callbacks carrying it only log a warning.
            contexts.Remove(context);
            return base.UninitializeCore();
        }

        protected override Misc.Result InitializeCore()
        {
            // A null hostname or password becomes an empty string; Username is passed as given.
            context = NativeFreeVnc.CreateContext(Settings.Hostname ?? string.Empty, Settings.Port, Settings.Username, SecureStringHelper.ToString(Settings.Password) ?? string.Empty);
            // Registered before any callback is attached, so a callback can always find this
            // session.
            contexts.Add(context, this);

            NativeFreeVnc.SetSecurityType(context, (uint) Settings.AuthenticationType);
            NativeFreeVnc.SetPreferredEncoding(context, (uint) Settings.Encoding);
            NativeFreeVnc.SetConnectionMode(context, (byte)FreeVncConnectionMode.Vnc);
            NativeFreeVnc.SetQualityMode(context, (uint) Settings.Quality);

            if (!string.IsNullOrEmpty(Settings.ProxyHost))
            {
                NativeFreeVnc.SetProxyHostname(context, Settings.ProxyHost);
            }
            
            NativeFreeVnc.SetOnRegionUpdated(context, regionUpdatedCallback);
            NativeFreeVnc.SetOnServerClipboard(context, serverClipboardCallback);
            // One handler serves both the server-clipboard and cut-text notifications.
            NativeFreeVnc.SetOnVncServerCutText(context, serverClipboardCallback);
            NativeFreeVnc.SetOnVncDisplayChange(context, vncDisplayChangeCallback);
            
            return base.InitializeCore();
        }

        protected override Misc.Result StartCore()
        {
            if (!StartUpdateThread())
            {
                return Misc.Result.FromError($"{typeof(FreeVncSession).Name} start failed", "Could not start update thread");
            }
            
            return base.StartCore();
        }

        private bool SendMouseEvent(byte mask, int x, int y)
        {
            if (context == IntPtr.Zero || ViewOnly || !Running())
                return false;

            // Divides the coordinates by the selected display's scale; for example, x = 300 at
            // scale 1.5 becomes 200, truncated by the ushort cast.
            float scale = 1;
            // SelectedDisplayIndex is -1 when there are no displays; the scale then stays 1.
            if (SelectedDisplayIndex > -1 && Displays != null)
            {
                scale = Displays[SelectedDisplayIndex].Scale;
            }
            
            NativeFreeVnc.SendMouseInput(context, mask, (ushort) (x / scale), (ushort) (y / scale));
            return true;
        }

        private bool StartUpdateThread()
        {
            // A background thread does not keep the process alive; Highest priority keeps frame
            // processing responsive.
            updateThread = new Thread(UpdateThreadMain)
            {
                Name = Settings.Hostname + " update thread",
                Priority = ThreadPriority.Highest, 
                IsBackground = true 
            };
            updateThread.Start();
            return true;
        }

        private void UpdateThreadMain()
        {
            try
            {
                while (Running())
                {
                    // Blocks until the native context signals an event.
                    NativeFreeVnc.WaitForSingleObject(context);

                    // The state may have changed during the wait; continue re-tests the loop
                    // condition, which then ends the loop.
                    if (!Running())
                    {
                        continue;
                    }

                    // Re-supplied on every pass, so the native side always writes into the
                    // renderer's current buffer.
                    NativeFreeVnc.SetDisplayBuffer(context, Renderer.Buffer);
                    // A negative result is a disconnection. Handlers may set CloseSession to ask
                    // for the session to be closed, and either way the loop stops.
                    if (NativeFreeVnc.CheckEventHandles(context) < 0)
                    {
                        var e = new DisconnectedEventArgs();
                        OnRenderedSessionDisconnection?.Invoke(e);

                        if (!e.CloseSession)
                            break;
                        // On another task: teardown waits for this thread to end.
                        System.Threading.Tasks.Task.Run(() => Close());
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so the finally block still runs.
                LauncherApp.Current.Get<Managers.LogManager>().LogException(ex, true);
            }
            finally
            {
                // Always signalled, even after an exception, so the wait in UninitializeCore can
                // return.
                updateThreadFinishedEvent.Set();
            }
        }
    }
}
