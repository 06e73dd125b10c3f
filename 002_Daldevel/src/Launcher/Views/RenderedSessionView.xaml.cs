/*
 * A WPF control that shows a session's rendered image and passes mouse and keyboard input to the
 * session through whichever input interfaces the session implements. The renderer's resize event
 * sets the image and its size, and the zoom methods scale that size by the view model's factors.
 * Mouse positions are mapped from the displayed image back into renderer pixels. Keyboard input
 * comes from a global low-level hook and is used only while this control has focus in the active
 * window; keys seen going down are remembered so they can all be released when focus is lost.
 * Cursor changes and outgoing clipboard text from the session are applied on the main thread.
 */
using Daldevel.Launcher.Extensions;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.Input;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Native;
using Daldevel.Launcher.Rendering;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Utilities;
using Daldevel.Launcher.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Daldevel.Launcher.Native.Win32;
using DesignerProperties = System.ComponentModel.DesignerProperties;
using Point = System.Windows.Point;
using Cursor = System.Windows.Input.Cursor;
using Keys = System.Windows.Forms.Keys;

namespace Daldevel.Launcher.Views
{
    public partial class RenderedSessionView : UserControl, IDisposable
    {
        /// <summary>
        /// The change callback wires up the new session's cursor and clipboard events as soon as
        /// the Session value is set.
        /// </summary>
        public static readonly DependencyProperty SessionProperty =
            DependencyProperty.Register("Session",
                typeof(IRenderedSession),
                typeof(RenderedSessionView),
                new FrameworkPropertyMetadata(null, OnSessionPropertyChanged));

        /// <summary>
        /// Creates its own renderer and starts both scale factors at 1, so before any zoom the
        /// image size equals the renderer size. Dispose undoes both event subscriptions made here.
        /// </summary>
        public RenderedSessionView()
        {
            InitializeComponent();
            // The cast is needed because OnResize and Dispose belong to the concrete
            // SessionRenderer, not to IRenderer.
            this.Renderer = new SessionRenderer();
            ((SessionRenderer)this.Renderer).OnResize += OnResize;

            this.SessionViewModel.ScaleX = 1f;
            this.SessionViewModel.ScaleY = 1f;

            // The keyboard hook event is static, so the design surface is kept from subscribing to
            // global key messages.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                KeyboardHook.OnMessage += KeyboardHook_OnMessage;
            }
        }
        /// <summary>
        /// Its Width and Height are the session's pixel size, used both for mapping mouse positions
        /// and for computing zoomed image sizes.
        /// </summary>
        public IRenderer Renderer { get; }

        public IRenderedSession Session
        {
            get => (IRenderedSession)GetValue(SessionProperty);
            set => SetValue(SessionProperty, value);
        }
        
        public void Zoom1To1()
        {
            this.SessionViewModel.ScaleY = 1;
            this.SessionViewModel.ScaleX = 1;
            this.ResizeAfterZoom();
        }

        /// <summary>
        /// Only ScaleY is tested, but both factors always move together here, so they stay equal.
        /// Quarter steps are exact in float, so from 1 there are eight steps up, the last going
        /// from 2.75 to 3.0, after which the test fails.
        /// </summary>
        public void ZoomIn()
        {
            if (this.SessionViewModel.ScaleY < 3f)
            {
                this.SessionViewModel.ScaleY += 0.25f;
                this.SessionViewModel.ScaleX += 0.25f;
                this.ResizeAfterZoom();
            }
        }

        /// <summary>
        /// The lower limit is 0.25: from 0.5 one step reaches 0.25, and further calls do nothing.
        /// </summary>
        public void ZoomOut()
        {
            if (this.SessionViewModel.ScaleY > 0.25f)
            {
                this.SessionViewModel.ScaleY -= 0.25f;
                this.SessionViewModel.ScaleX -= 0.25f;
                this.ResizeAfterZoom();
            }
        }

        /// <summary>
        /// Subscriptions depend on which interfaces the new value implements; a null value matches
        /// neither test and adds nothing.
        /// </summary>
        private static void OnSessionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as RenderedSessionView;

            if (e.NewValue is ICursorSession cursorSession)
            {
                cursorSession.OnCursorChanged += control.CursorSession_OnCursorChanged;
            }

            if (e.NewValue is IClipboardSession clipboardSession)
            {
                // Two-way clipboard sharing is set up only for sessions that are also
                // InternalSession, because only that type exposes the state event used to undo the
                // static subscription.
                if (e.NewValue is InternalSession internalSession)
                {
                    clipboardSession.OnClipboardTextUpdate += control.ClipboardSession_OnClipboardTextUpdate;
                    ClipboardUtility.OnClipboardTextUpdate += clipboardSession.UpdateClipboardText;
                    internalSession.OnStateChanged += (session, state) =>
                    {
                        // Unsubscribing on Closed stops the static ClipboardUtility event from
                        // calling a session that has closed.
                        if (state == SessionState.Closed)
                        {
                            ClipboardUtility.OnClipboardTextUpdate -= clipboardSession.UpdateClipboardText;
                        }
                    };
                }
            }
        }
        
        /// <summary>
        /// The update is run on the main thread before it touches the WPF clipboard.
        /// </summary>
        private void ClipboardSession_OnClipboardTextUpdate(IClipboardSession session, string text)
        {
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                System.Windows.Clipboard.SetText(text);
            });
        }

        private void Control_GotFocus(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases every key still held, so the session does not see keys stuck down after focus
        /// moves away.
        /// </summary>
        private void Control_LostFocus(object sender, EventArgs e)
        {
            this.SendAllKeyUp();
        }

        private void Control_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Taking keyboard focus here is what lets the hook handler pass its focus check, so
            // clicking the image turns keyboard forwarding on.
            Keyboard.Focus(this);
            // The back and forward side buttons are not forwarded to the session.
            if (e.ChangedButton == MouseButton.XButton1 || e.ChangedButton == MouseButton.XButton2)
            {
                return;
            }

            var position = this.GetPosition(e);
            (this.Session as IMouseSession)?.HandleMouseDown(
                this.GetButtons(e),
                e.ChangedButton.ToMouseButton(),
                (int)position.X,
                (int)position.Y);
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            var position = this.GetPosition(e);
            (this.Session as IMouseSession)?.HandleMouseMove(
                this.GetButtons(e),
                (int)position.X,
                (int)position.Y);
        }

        private void Control_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);

            if (e.ChangedButton == MouseButton.XButton1 || e.ChangedButton == MouseButton.XButton2)
            {
                return;
            }

            var position = this.GetPosition(e);
            (this.Session as IMouseSession)?.HandleMouseUp(
                this.GetButtons(e),
                e.ChangedButton.ToMouseButton(),
                (int)position.X,
                (int)position.Y);
        }

        /// <summary>
        /// Delta is passed as WPF reports it, where one wheel notch is 120 and its sign gives the
        /// direction.
        /// </summary>
        private void Control_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var position = this.GetPosition(e);
            (this.Session as IMouseSession)?.HandleMouseScroll(
                this.GetButtons(e),
                (int)position.X,
                (int)position.Y,
                e.Delta);
        }


        /// <summary>
        /// The cursor is converted and set on the main thread, since the session may raise this
        /// from elsewhere.
        /// </summary>
        private void CursorSession_OnCursorChanged(ICursorSession session, SessionCursor cursor)
        {
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                this.Cursor = cursor.SessionCursorToCursor();
            });
        }

        /// <summary>
        /// Builds a flag set of the buttons held at the time of the event; with left and right both
        /// down the result is Left | Right. Side buttons are never included.
        /// </summary>
        private MouseButtons GetButtons(MouseEventArgs args)
        {
            var buttons = MouseButtons.None;

            if (args.LeftButton == MouseButtonState.Pressed) buttons |= MouseButtons.Left;
            if (args.RightButton == MouseButtonState.Pressed) buttons |= MouseButtons.Right;
            if (args.MiddleButton == MouseButtonState.Pressed) buttons |= MouseButtons.Middle;

            return buttons;
        }

        /// <summary>
        /// Turns a point on the displayed image into renderer pixels, so the result does not depend
        /// on zoom. Example: image shown 800 wide for a 1600-wide renderer, click at x 200 gives
        /// 200 / 800 = 0.25, then 0.25 * 1600 = 400.
        /// </summary>
        private Point GetPosition(MouseEventArgs args)
        {
            var position = args.GetPosition(this.imgRender);
            position.X /= this.imgRender.ActualWidth;
            position.Y /= this.imgRender.ActualHeight;
            position.X *= this.Renderer.Width;
            position.Y *= this.Renderer.Height;
            return position;
        }

        /// <summary>
        /// Returns the value a sym-key session expects: a table value for non-printing keys,
        /// otherwise the first character Windows produces for the key under the current keyboard
        /// state and layout, or 0 when none is produced.
        /// </summary>
        private uint GetSymKey(int vkCode)
        {
            var specialKey = specialKeys.TryGetValue((Keys)vkCode, out var specialUnicodeVal)
                ? specialUnicodeVal
                : 0;

            if (specialKey != 0)
            {
                return specialKey;
            }

            // GetKeyboardState fills one byte per virtual key; a byte with its high bit set marks
            // that key as down.
            var keyState = new byte[256];
            var result = Win32.GetKeyboardState(keyState);

            if (!result) return 0;

            this.InsertMissingKeyState(keyState);
            // Control is cleared after the modifiers are merged in, so Ctrl+C is translated to 'c'
            // rather than to a control character.
            keyState[(int)Keys.ControlKey] = 0x00;
            keyState[(int)Keys.LControlKey] = 0x00;
            keyState[(int)Keys.RControlKey] = 0x00;

            var unicodeResult = new StringBuilder();
            // Mapping type 0 turns the virtual key into the scan code that ToUnicodeEx needs.
            var scanCode = Win32.MapVirtualKey((uint)vkCode, 0x00);
            Win32.ToUnicodeEx((uint)vkCode, scanCode, keyState, unicodeResult, 0x05, 0, Win32.GetKeyboardLayout(0));

            if (unicodeResult.Length == 0)
            {
                return 0;
            }

            return unicodeResult.ToString()[0];
        }

        /// <summary>
        /// Offers the key to the session as a scan code, then as a virtual key code, then as a sym
        /// key, stopping at the first handler that returns true. The sym key is only computed if
        /// both earlier handlers decline.
        /// </summary>
        private bool HandleKeyDown(LowLevelKeyboardStruct param, bool extended)
        {
            if (this.Session is IScanCodeSession scanCodeSession)
            {
                if (scanCodeSession.HandleScanCodeDown((uint)param.ScanCode, extended))
                {
                    return true;
                }
            }

            if (this.Session is IVirtualKeyCodeSession vkSession)
            {
                if (vkSession.HandleVirtualKeyCodeDown((uint)param.VkCode, extended))
                {
                    return true;
                }
            }

            if (this.Session is ISymKeySession symSession)
            {
                if (symSession.HandleSymKeyDown(this.GetSymKey(param.VkCode)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same order as HandleKeyDown, so a release reaches the same handler as its press
        /// when the session answers both the same way.
        /// </summary>
        private bool HandleKeyUp(LowLevelKeyboardStruct param, bool extended)
        {
            if (this.Session is IScanCodeSession scanCodeSession)
            {
                if (scanCodeSession.HandleScanCodeUp((uint)param.ScanCode, extended))
                {
                    return true;
                }
            }

            if (this.Session is IVirtualKeyCodeSession vkSession)
            {
                if (vkSession.HandleVirtualKeyCodeUp((uint)param.VkCode, extended))
                {
                    return true;
                }
            }

            if (this.Session is ISymKeySession symSession)
            {
                if (symSession.HandleSymKeyUp(this.GetSymKey(param.VkCode)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks modifiers recorded in pressedKeys as down in the state array, using the same
        /// values as specialKeys. A left modifier sets both the generic and the left-hand entries;
        /// a right modifier sets only the right-hand entry.
        /// </summary>
        private void InsertMissingKeyState(byte[] keyState)
        {
            const int XK_Shift_L = 0xFFE1;
            const int XK_Shift_R = 0xFFE2;
            const int XK_Control_L = 0xFFE3;
            const int XK_Control_R = 0xFFE4;
            const int XK_Alt_L = 0xFFE9;
            const int XK_Alt_R = 0xFFEA;

            if (this.pressedKeys.Contains(XK_Shift_L))
            {
                keyState[(int)Keys.ShiftKey] = 0x80;
                keyState[(int)Keys.LShiftKey] = 0x80;
            }

            if (this.pressedKeys.Contains(XK_Shift_R))
            {
                keyState[(int)Keys.RShiftKey] = 0x80;
            }

            if (this.pressedKeys.Contains(XK_Control_L))
            {
                keyState[(int)Keys.ControlKey] = 0x80;
                keyState[(int)Keys.LControlKey] = 0x80;
            }

            if (this.pressedKeys.Contains(XK_Control_R))
            {
                keyState[(int)Keys.RControlKey] = 0x80;
            }

            if (this.pressedKeys.Contains(XK_Alt_L))
            {
                keyState[(int)Keys.Menu] = 0x80;
                keyState[(int)Keys.LMenu] = 0x80;
            }

            if (this.pressedKeys.Contains(XK_Alt_R))
            {
                keyState[(int)Keys.RMenu] = 0x80;
            }
        }

        /// <summary>
        /// Runs for every key message in the system. When the control is not the focused element of
        /// an active window, held keys are released and the message is ignored; after the first
        /// such call heldKeys is empty, so later ones send nothing.
        /// </summary>
        private void KeyboardHook_OnMessage(int nCode, IntPtr wParam, IntPtr lParam, ref bool callNextHook)
        {
            var window = Window.GetWindow(this);

            if (window == null || window.IsActive == false || Keyboard.FocusedElement != this)
            {
                this.SendAllKeyUp();
                return;
            }

            // lParam points to the hook's keyboard structure, which is copied out before its
            // fields are read.
            var param = Marshal.PtrToStructure<LowLevelKeyboardStruct>(lParam);
            bool extended = (param.Flags & LowLevelKeyboardFlags.Extended) != 0;

            // System key messages are handled too, so keys pressed with Alt are forwarded like any
            // others.
            if (wParam == (IntPtr)WindowMessage.WM_KEYDOWN || wParam == (IntPtr)WindowMessage.WM_SYSKEYDOWN)
            {
                this.heldKeys.Add(param);
                this.HandleKeyDown(param, extended);
            }
            else if (wParam == (IntPtr)WindowMessage.WM_KEYUP || wParam == (IntPtr)WindowMessage.WM_SYSKEYUP)
            {
                // A release is matched to its press by scan code and virtual key code only,
                // because its flags differ from those of the press. Only the first match is
                // removed.
                this.heldKeys.Remove(this.heldKeys.FirstOrDefault(x => x.ScanCode == param.ScanCode && x.VkCode == param.VkCode));
                this.HandleKeyUp(param, extended);
            }
        }

        private void OnResize(SessionRenderer renderer, int width, int height)
        {
            // The size the renderer reports is applied as given, without ScaleX or ScaleY. Each
            // resize brings a new bitmap, which the image then shows.
            this.imgRender.Source = renderer.Bitmap;
            this.SessionViewModel.ImageRendererWidth = width;
            this.SessionViewModel.ImageRendererHeight = height;
        }

        /// <summary>
        /// Sets the displayed size from the renderer size and the current scale; for example a 1024
        /// x 768 renderer at scale 1.25 gives 1280 x 960.
        /// </summary>
        private void ResizeAfterZoom()
        {
            this.SessionViewModel.ImageRendererWidth = this.Renderer.Width * this.SessionViewModel.ScaleX;
            this.SessionViewModel.ImageRendererHeight = this.Renderer.Height * this.SessionViewModel.ScaleY;
        }

        /// <summary>
        /// Each stored key is released with the extended flag it had when pressed, and the set is
        /// cleared only once every release has been sent.
        /// </summary>
        private void SendAllKeyUp()
        {
            foreach (var param in this.heldKeys)
            {
                bool extended = (param.Flags & LowLevelKeyboardFlags.Extended) != 0;

                this.HandleKeyUp(param, extended);
            }

            this.heldKeys.Clear();
        }

        /// <summary>
        /// heldKeys holds the hook structures of keys pressed while the control had focus;
        /// pressedKeys holds the sym values that InsertMissingKeyState reads.
        /// </summary>
        private readonly HashSet<LowLevelKeyboardStruct> heldKeys = new HashSet<LowLevelKeyboardStruct>();
        private readonly HashSet<uint> pressedKeys = new HashSet<uint>();

        /// <summary>
        /// Keys found here skip ToUnicodeEx and send a fixed value; generic and left-hand modifiers
        /// share one value, and right-hand ones have their own.
        /// </summary>
        private static readonly Dictionary<Keys, uint> specialKeys = new Dictionary<Keys, uint>()
        {
            { Keys.Back, (uint) 0xFF08 },
            { Keys.Tab, (uint) 0xFF09 },
            { Keys.Return, (uint) 0xFF0D },
            { Keys.Escape, (uint) 0xFF1B },
            { Keys.Home, (uint) 0xFF50 },
            { Keys.Left, (uint) 0xFF51 },
            { Keys.Up, (uint) 0xFF52 },
            { Keys.Right, (uint) 0xFF53 },
            { Keys.Down, (uint) 0xFF54 },
            { Keys.Prior, (uint) 0xFF55 },
            { Keys.Next, (uint) 0xFF56 },
            { Keys.End, (uint) 0xFF57 },
            { Keys.Insert, (uint) 0xFF63 },
            { Keys.Delete, (uint) 0xFFFF },
            { Keys.LWin, (uint) 0xFFEB },
            { Keys.RWin, (uint) 0xFFEC },
            { Keys.Apps, (uint) 0xFFEE },
            { Keys.ShiftKey, (uint) 0xFFE1 },
            { Keys.LShiftKey, (uint) 0xFFE1 },
            { Keys.RShiftKey, (uint) 0xFFE2 },
            { Keys.Alt, (uint) 0xFFE9 },
            { Keys.Menu, (uint) 0xFFE9 },
            { Keys.LMenu, (uint) 0xFFE9 },
            { Keys.RMenu, (uint) 0xFFEA },
            { Keys.ControlKey, (uint) 0xFFE3 },
            { Keys.LControlKey, (uint) 0xFFE3 },
            { Keys.RControlKey, (uint) 0xFFE4 },
            { Keys.F1, (uint) 0xFFBE },
            { Keys.F2, (uint) 0xFFBF },
            { Keys.F3, (uint) 0xFFC0 },
            { Keys.F4, (uint) 0xFFC1 },
            { Keys.F5, (uint) 0xFFC2 },
            { Keys.F6, (uint) 0xFFC3 },
            { Keys.F7, (uint) 0xFFC4 },
            { Keys.F8, (uint) 0xFFC5 },
            { Keys.F9, (uint) 0xFFC6 },
            { Keys.F10, (uint) 0xFFC7 },
            { Keys.F11, (uint) 0xFFC8 },
            { Keys.F12, (uint) 0xFFC9 },
        };

        /// <summary>
        /// Removes the handler from the static hook event, which would otherwise keep calling this
        /// control, and disposes the renderer only after its resize handler is detached.
        /// </summary>
        public void Dispose()
        {
            ((SessionRenderer)this.Renderer).OnResize -= this.OnResize;
            KeyboardHook.OnMessage -= KeyboardHook_OnMessage;
            ((SessionRenderer)this.Renderer).Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
