/*
 * Declares the managed side of a native RDP library: flag constants for input events, delegate
 * types the library calls back through, and P/Invoke entry points, all using the Cdecl convention.
 * A handle from CreateInstance is passed first to the settings, callback, input and connection
 * calls, and FreeInstance releases it. Calls without a handle, such as the shared-buffer,
 * error-text, key-mapping and log-output functions, stand alone. Strings and bools use default
 * marshalling, which means ANSI strings and 4-byte Win32 BOOL values, unless an attribute says
 * otherwise.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Launcher.Native.FreeRdp
{
    /// <summary>
    /// Holds no state of its own; all session state lives in the native instance behind each
    /// handle.
    /// </summary>
    public static class NativeFreeRdp
    {
        /// <summary>
        /// Keyboard flag bits that combine with OR; for example, KeyUp | KeyExtended is 0x8000 |
        /// 0x0100 = 0x8100.
        /// </summary>
        public const int KeyDown = 0x00004000;
        public const int KeyExtended = 0x0100;
        public const int KeyUp = 0x00008000;

        /// <summary>
        /// Mouse flag bits that combine with OR, for example MouseDown | MouseLeft = 0x9000.
        /// MouseDown has the same value as KeyUp, and MouseMiddle the same value as KeyDown, so a
        /// value only has meaning together with the kind of event it is sent with.
        /// </summary>
        public const int MouseDown = 0x00008000;
        public const int MouseMove = 0x00000800;
        public const int MouseWheelDown = 0x0388;
        public const int MouseWheelUp = 0x0278;
        public const int MouseLeft = 0x00001000;
        public const int MouseRight = 0x00002000;
        public const int MouseMiddle = 0x00004000;

        /// <summary>
        /// Every import below loads this DLL by file name, so it has to be where the Windows DLL
        /// search finds it, for example next to the executable.
        /// </summary>
        public const string LibName = "DaldevelRDP.dll";

        /// <summary>
        /// Because the three strings are ref, values set in the handler are marshalled back to the
        /// native side. A delegate instance passed to native code must stay referenced from managed
        /// code for as long as the library may call it, since the marshaller does not keep it
        /// alive.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool AuthenticateCallback(IntPtr context, ref string username, ref string password,
                                                  ref string domain);


        /// <summary>
        /// Gives a raw pointer and a length instead of a string, so the handler decides how to
        /// decode the clipboard data.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ClipboardUpdateCallback(IntPtr context, IntPtr buffer, int length);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DefaultCursorCallback(IntPtr context);


        /// <summary>
        /// Returns an IntPtr to the native side. The uint id is the key shared with
        /// NewCursorCallback and SetCursorCallback; all three are registered, together with
        /// DefaultCursorCallback, in one SetOnCursorNotifications call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr FreeCursorCallback(IntPtr context, uint id);


        /// <summary>
        /// Passes the cursor image as a pointer along with its position, size and hotspot, filed
        /// under an id that SetCursorCallback and FreeCursorCallback refer to.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewCursorCallback(IntPtr context, uint id, IntPtr data, int x, int y, int w, int h,
                                               int hotX, int hotY);


        /// <summary>
        /// Has the same x, y, width, height shape as IRenderer.Invalidate, so a handler can forward
        /// the changed block as it is.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);


        /// <summary>
        /// Unlike RegionUpdatedCallback, it returns an IntPtr, which is the same type as the buffer
        /// given to SetInitialBuffer and as IRenderer.Buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr DesktopSizeChangedCallback(IntPtr context, int width, int height);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetCursorCallback(IntPtr context, uint id);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ErrorCallback(IntPtr context, int code);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool VerifyCertificateCallback(IntPtr context, string subject, string issuer, string fingerprint);


        /// <summary>
        /// Gets the certificate as raw data (a pointer and a length) with the host, port and flags,
        /// and answers with an int where VerifyCertificateCallback answers with a bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int VerifyX509CertificateCallback(IntPtr context, IntPtr buffer, int length, string hostname, int port, uint flags);


        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_check_event_handles")]
        public static extern int CheckEventHandles(IntPtr instance, IntPtr buffer);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_connect")]
        public static extern int Connect(IntPtr instance);

        /// <summary>
        /// Returns the handle that the instance calls take first; after FreeInstance, the handle
        /// must not be passed to any call.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_new")]
        public static extern IntPtr CreateInstance();

        /// <summary>
        /// The name is the key: DestroySharedBuffer takes only the name, so the same string has to
        /// be kept to release the buffer.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_create_shared_buffer")]
        public static extern IntPtr CreateSharedBuffer(string name, int size);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_destroy_shared_buffer")]
        public static extern void DestroySharedBuffer(string name);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_disconnect")]
        public static extern void Disconnect(IntPtr instance);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_free")]
        public static extern void FreeInstance(IntPtr instance);

        /// <summary>
        /// Returns a raw pointer rather than a string, so the marshaller leaves the native text
        /// alone and the caller reads it with a Marshal.PtrToString method.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_error_info_string")]
        public static extern IntPtr GetErrorInfoString(int code);

        /// <summary>
        /// Reads the library's per-instance error, not the Win32 last error that
        /// Marshal.GetLastWin32Error returns.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_last_error")]
        public static extern int GetLastError(IntPtr instance);

        /// <summary>
        /// Works without an instance; the uint scancode it returns is the type SendScanCode takes.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_scancode_from_vk")]
        public static extern uint GetScanCodeFromVK(uint keycode, uint keyboardType);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_get_vk_from_keycode")]
        public static extern uint GetVKFromKeyCode(uint keycode, uint flags);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_redirect_drive")]
        public static extern void RedirectDrive(IntPtr instance, string name, string path);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_clipboard_data")]
        public static extern void SendClipboard(IntPtr instance, string text, int length);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_cursor_event")]
        public static extern void SendCursorEvent(IntPtr instance, int x, int y, int flags);

        /// <summary>
        /// Has the same signature as SendVirtualKeyCode but a different native entry point, so
        /// swapping the two still compiles while sending something else.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_input")]
        public static extern void SendKeyEvent(IntPtr instance, int keycode, bool down);

        /// <summary>
        /// Flags come before the scancode here, the reverse of the keycode-first order in
        /// SendKeyEvent.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_scancode")]
        public static extern void SendScanCode(IntPtr instance, int flags, uint scancode);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_unicode")]
        public static extern void SendUnicode(IntPtr instance, int unicode);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_send_vkcode")]
        public static extern void SendVirtualKeyCode(IntPtr instance, int keycode, bool down);

        /// <summary>
        /// Width, height, colour depth and port are uint while codecLevel is int; a negative int
        /// cast unchecked to uint wraps, so -1 becomes 4294967295.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_connection_info")]
        public static extern bool SetConnectionInfo(IntPtr instance, string hostname, string username, string password,
                                                    string domain, uint width, uint height, uint color_depth,
                                                    uint port, int codecLevel);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_console_mode")]
        public static extern bool SetConsoleMode(IntPtr instance, bool useConsoleMode, bool useRestrictedAdminMode);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_gateway_settings")]
        public static extern bool SetGatewaySettings(IntPtr instance, string hostname, uint port, string username,
                                                     string password, string domain, bool bypassLocal);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_hyperv_info")]
        public static extern bool SetHyperVInfo(IntPtr instance, string pcb);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_initial_buffer")]
        public static extern bool SetInitialBuffer(IntPtr instance, IntPtr buffer);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_keyboard_layout")]
        public static extern bool SetKeyboardLayout(IntPtr instance, int layoutID);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_load_balance_info")]
        public static extern bool SetLoadBalanceInfo(IntPtr instance, string info);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_log_output")]
        public static extern void SetLogOutputFile(string path, string name);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_authenticate")]
        public static extern void SetOnAuthenticate(IntPtr instance, AuthenticateCallback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_clipboard_update")]
        public static extern void SetOnClipboardUpdate(IntPtr instance, ClipboardUpdateCallback fn);

        /// <summary>
        /// Registers four callbacks in one call; each delegate needs its own managed reference for
        /// the life of the instance.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_cursor_notifications")]
        public static extern void SetOnCursorNotifications(IntPtr instance, NewCursorCallback newCursor,
                                                           FreeCursorCallback freeCursor,
                                                           SetCursorCallback setCursor,
                                                           DefaultCursorCallback defaultCursor);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_error")]
        public static extern void SetOnError(IntPtr instance, ErrorCallback fn);

        /// <summary>
        /// Takes the same AuthenticateCallback type as SetOnAuthenticate, so one handler type
        /// serves both, while the separate registrations keep gateway and session credentials
        /// apart.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_gateway_authenticate")]
        public static extern void SetOnGatewayAuthenticate(IntPtr instance, AuthenticateCallback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_on_region_updated")]
        public static extern void SetOnRegionUpdated(IntPtr instance, RegionUpdatedCallback callback);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_on_desktop_size_changed")]
        public static extern void SetOnDesktopSizeChanged(IntPtr instance, DesktopSizeChangedCallback callback);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_verify_certificate")]
        public static extern void SetOnVerifyCertificate(IntPtr instance, VerifyCertificateCallback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_set_on_verify_x509_certificate")]
        public static extern void SetOnVerifyX509Certificate(IntPtr instance, VerifyX509CertificateCallback fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_data_directory")]
        public static extern void SetPaths(IntPtr instance, string home);

        /// <summary>
        /// Takes seven positional bools; swapping two still compiles, so named arguments at the
        /// call site protect the order.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_performance_flags")]
        public static extern bool SetPerformanceFlags(IntPtr instance, bool disableWallpaper,
                                                      bool allowFontSmoothing,
                                                      bool allowDesktopComposition, bool bitmapCacheEnabled,
                                                      bool disableFullWindowDrag, bool disableMenuAnims,
                                                      bool disableThemes);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_all_drives")]
        public static extern void SetRedirectAllDrives(IntPtr instance, bool redirect);

        /// <summary>
        /// redirectAudio is an int, not a bool, so it can carry more than two choices;
        /// redirectCapture is a plain bool.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_audio")]
        public static extern bool SetRedirectAudio(IntPtr instance, int redirectAudio, bool redirectCapture);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_clipboard")]
        public static extern bool SetRedirectClipboard(IntPtr instance, bool redirectClipboard);

        /// <summary>
        /// Returns int, as SetRedirectSmartCards does, while most Set calls return bool and
        /// SetRedirectAllDrives returns nothing.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_home_drive")]
        public static extern int SetRedirectHomeDrive(IntPtr instance, bool redirect);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_redirect_smartcards")]
        public static extern int SetRedirectSmartCards(IntPtr instance, bool redirect);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_scale_factor")]
        public static extern bool SetScaleFactor(IntPtr instance, uint desktopScaleFactor, uint deviceScaleFactor);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_security_info")]
        public static extern bool SetSecurityInfo(IntPtr instance, bool useTLS, bool useNLA);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_set_smart_sizing")]
        public static extern bool SetSmartSizing(IntPtr instance, bool smartSizing);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_shall_disconnect")]
        public static extern bool ShallDisconnect(IntPtr instance);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_freerdp_sync_toggle_keys")]
        public static extern void SyncToggleKeys(IntPtr instance);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "csharp_waitforsingleobject")]
        public static extern int WaitForSingleObject(IntPtr instance);
    }
}
