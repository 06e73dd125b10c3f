/*
 * Declares the managed side of a native VNC and ARD library with the Cdecl convention: mouse
 * button masks, callback delegate types and P/Invoke entry points. CreateContext takes the host,
 * port and credentials and returns the context handle that every other call here takes first.
 * Settings such as connection mode, security type, quality and encoding are passed as plain byte
 * or uint numbers, so enum values are cast before the call. Callbacks report the display layout,
 * changed regions and clipboard data.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Launcher.Native.FreeVnc
{
    public static class NativeFreeVnc
    {
        /// <summary>
        /// Standard VNC button bits are bit 0 for left, bit 1 for middle and bit 2 for right; left
        /// and right held together give 0x01 | 0x04 = 0x05.
        /// </summary>
        public const int VncMouseLeft = 0x01;
        public const int VncMouseMiddle = 0x02;
        public const int VncMouseRight = 0x04;

        /// <summary>
        /// The ARD masks swap middle and right compared with the VNC masks, so a mask built from
        /// one set means a different button under the other; left plus right here is 0x01 | 0x02 =
        /// 0x03.
        /// </summary>
        public const int ArdMouseLeft = 0x01;
        public const int ArdMouseMiddle = 0x04;
        public const int ArdMouseRight = 0x02;
        /// <summary>
        /// The wheel bits 0x08 (up) and 0x10 (down) are the fourth and fifth button bits of the RFB
        /// mask, and they fit the byte buttonMask of SendMouseInput.
        /// </summary>
        public const int MouseWheelDown = 0x010;
        public const int MouseWheelUp = 0x008;

        public const string LibName = "DaldevelARD.dll";

        /// <summary>
        /// The struct is passed by ref, so the marshaller copies the 745-byte layout in before the
        /// handler runs and copies any changes back after it returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint DisplayInfo2Callback(IntPtr context, IntPtr updateRect, ref FreeVncDisplayInfo2 displayInfo2);


        /// <summary>
        /// This delegate and the one below carry the UnmanagedFunctionPointer attribute, so they are
        /// marshalled with the Cdecl convention that the native library uses.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);


        /// <summary>
        /// One delegate type serves both SetOnServerClipboard and SetOnVncServerCutText; the data
        /// arrives as a raw pointer and a length for the handler to copy out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServerClipboardCallback(IntPtr context, IntPtr ptr, int length);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VncDisplayChangeCallback(IntPtr context, IntPtr updateRect);


        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_check_event_handles")]
        public static extern int CheckEventHandles(IntPtr context);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_connect")]
        public static extern int Connect(IntPtr context);

        /// <summary>
        /// Unlike the RDP library, the host and credentials are given at creation instead of
        /// through a separate settings call.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_context_new")]
        public static extern IntPtr CreateContext(string host, int port, string username, string password);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_disconnect")]
        public static extern int Disconnect(IntPtr context);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_get_apple_remote_desktop")]
        public static extern bool IsAppleRemoteDesktop(IntPtr context);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_get_server_height")]
        public static extern uint GetServerHeight(IntPtr context);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_get_server_width")]
        public static extern uint GetServerWidth(IntPtr context);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_send_keyboard_event")]
        public static extern void SendKeyboardInput(IntPtr context, uint keycode, uint keysym, bool down);

        /// <summary>
        /// Coordinates are ushort; a negative int cast unchecked to ushort wraps (-1 becomes
        /// 65535), so values are clamped to 0..65535 first.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_send_mouse_input")]
        public static extern void SendMouseInput(IntPtr context, byte buttonMask, ushort x, ushort y);

        /// <summary>
        /// Takes a byte, and the FreeVncConnectionMode values 1 and 2 fit after a cast.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_connection_mode")]
        public static extern void SetConnectionMode(IntPtr context, byte mode);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_session_select_request_type")]
        public static extern void SetSessionSelectRequestType(IntPtr context, uint type);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_session_visibility")]
        public static extern void SetSessionVisibility(IntPtr context, bool visibility, string message);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_security_type")]
        public static extern void SetSecurityType(IntPtr context, uint securityType);

        /// <summary>
        /// Like SetSecurityType and SetPreferredEncoding, this takes a raw uint code, and no type
        /// check ties it to an enum, so any number compiles.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_quality_mode")]
        public static extern void SetQualityMode(IntPtr context, uint qualityMode);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_preferred_encoding")]
        public static extern void SetPreferredEncoding(IntPtr context, uint encoding);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_proxy_hostname")]
        public static extern void SetProxyHostname(IntPtr context, string host);

        /// <summary>
        /// Returns nothing here, unlike the int returned by the RDP library's function of the same
        /// name.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_waitforsingleobject")]
        public static extern void WaitForSingleObject(IntPtr context);

        /// <summary>
        /// Takes native memory and a length rather than a string, so the caller allocates and fills
        /// the buffer and chooses the text encoding.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_send_clipboard")]
        public static extern void SendClipboard(IntPtr context, IntPtr ptr, int length);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_display_buffer")]
        public static extern void SetDisplayBuffer(IntPtr context, IntPtr buffer);

        /// <summary>
        /// Callbacks registered here must stay referenced from managed code while the context
        /// lives; otherwise a collected delegate leaves the native side with a dead pointer.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freenvc_set_on_display_info")]
        public static extern void SetOnDisplayInfo(IntPtr context, DisplayInfo2Callback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freenvc_set_on_server_clipboard")]
        public static extern void SetOnServerClipboard(IntPtr context, ServerClipboardCallback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freenvc_set_on_display_change")]
        public static extern void SetOnVncDisplayChange(IntPtr context, VncDisplayChangeCallback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_on_server_cut_text")]
        public static extern void SetOnVncServerCutText(IntPtr context, ServerClipboardCallback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_on_region_updated")]
        public static extern void SetOnRegionUpdated(IntPtr context, RegionUpdatedCallback fn);

        /// <summary>
        /// When incremental is true, only changed areas are requested; when false, the whole
        /// framebuffer is requested, as in the RFB update request.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_request_framebuffer_update")]
        public static extern void RequestFrameBufferUpdate(IntPtr context, bool incremental);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_request_server_clipboard")]
        public static extern void RequestServerClipboard(IntPtr context);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_send_switch_desktop")]
        public static extern void SendUltraSwitchDesktop(IntPtr context, ushort x, ushort y);

        /// <summary>
        /// displayId is a uint, the type of FreeVncDisplay2.DisplayID.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "freevnc_set_ard_display")]
        public static extern void SetArdDisplay(IntPtr context, uint displayId);
    }
}
