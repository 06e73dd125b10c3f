/*
 * Routes calls from the native VNC library back to the managed session that owns the context they
 * name. The three callback delegates live in static fields, so they stay reachable for as long as
 * native code may call them. Each handler first looks its context up in the shared `contexts`
 * table. A context that was never registered, or has already been removed, only produces a logged
 * warning. A context that is found has its event passed on to that session's clipboard event or
 * its renderer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Native.FreeVnc;

namespace Daldevel.Launcher.Sessions.FreeVnc
{
    public partial class FreeVncSession
    {
        private static readonly NativeFreeVnc.RegionUpdatedCallback regionUpdatedCallback = OnRegionUpdatedCallback;
        private static readonly NativeFreeVnc.ServerClipboardCallback serverClipboardCallback = OnServerClipboardCallback;
        private static readonly NativeFreeVnc.VncDisplayChangeCallback vncDisplayChangeCallback = OnVncDisplayChangeCallback;
        /// <summary>
        /// Filled by InitializeCore and emptied by UninitializeCore; every callback resolves its
        /// session through it.
        /// </summary>
        private static readonly NativeContextDictionary<FreeVncSession> contexts = new NativeContextDictionary<FreeVncSession>();

        [MonoPInvokeCallback(typeof(NativeFreeVnc.ServerClipboardCallback))]
        private static void OnServerClipboardCallback(nint context, nint ptr, int length)
        {
            if (!contexts.TryGetValue(context, out var session))
            {
                LogInvalidContext(context);
                return;
            }

            // Copies `length` bytes out of native memory before decoding them as UTF-8; a length
            // of zero gives an empty string.
            var data = new byte[length];
            Marshal.Copy(ptr, data, 0, length);
            var text = Encoding.UTF8.GetString(data);              

            session.OnClipboardTextUpdate?.Invoke(session, text);
        }

        [MonoPInvokeCallback(typeof(NativeFreeVnc.VncDisplayChangeCallback))]
        private static void OnVncDisplayChangeCallback(nint context, nint updateRect)
        {
            if (!contexts.TryGetValue(context, out var session))
            {
                LogInvalidContext(context);
                return;
            }

            // Ignores `updateRect` and asks the context for the server's current width and height
            // instead.
            session.Renderer.Resize((int) NativeFreeVnc.GetServerWidth(context), (int) NativeFreeVnc.GetServerHeight(context));
        }

        [MonoPInvokeCallback(typeof(NativeFreeVnc.RegionUpdatedCallback))]
        private static void OnRegionUpdatedCallback(nint context, int x, int y, int width, int height)
        {
            if (!contexts.TryGetValue(context, out var session))
            {
                LogInvalidContext(context);
                return;
            }

            // Marks only the reported rectangle dirty, so the renderer redraws just that region.
            session.Renderer.Invalidate(x, y, width, height);
        }
        
        /// <summary>
        /// The caller-info defaults let the warning name the callback that got the unknown context,
        /// not this helper.
        /// </summary>
        private static void LogInvalidContext(nint context, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber]  int sourceLineNumber = 0)
        {
            LauncherApp.Current.Get<Managers.LogManager>().LogWarning($"Invalid context ({context})", memberName, sourceFilePath, sourceLineNumber);
        }
    }
}
