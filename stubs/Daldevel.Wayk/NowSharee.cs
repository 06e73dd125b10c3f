// Stand-in for the Wayk SDK (Daldevel.Wayk.Native): the sharee that connects to a remote host, its
// codec, keyboard, capabilities and authentication. There is no engine: Connect reports failure,
// nothing is drawn or sent, no license is loaded and no capability or method is offered.
using System;
using Daldevel.Wayk.Net;

namespace Daldevel.Wayk.Native
{
    public enum NowAuthType
    {
        Pfp,
        SecureRemotePassword,
        Srd
    }

    public enum NowOsType
    {
        Windows,
        macOS,
        Linux
    }

    public enum NowInputAction
    {
        CtrlAltDel
    }

    [Flags]
    public enum NowInputActionFlags
    {
        None = 0,
        Disabled = 1
    }

    public class NowApp
    {
        public static NowApp Instance { get; } = new NowApp();

        /// <summary>
        /// No license can be loaded without the engine.
        /// </summary>
        public bool LoadLicense()
        {
            return false;
        }
    }

    public class NowSettings
    {
        public string TargetHostname { get; set; }
    }

    public delegate void NowGraphicsUpdateEventHandler(NowSharee sharee, NowGraphicsUpdateEventArgs args);

    public delegate void NowChannelOpenEventHandler(NowSharee sharee, NowChannel channel);

    public class NowGraphicsUpdateEventArgs : EventArgs
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public IntPtr Buffer { get; set; }
        public uint BufferSize { get; set; }
        public uint CodecId { get; set; }
    }

    public class NowSharee : IDisposable
    {
        public NowSharee(NowSettings settings)
        {
            Settings = settings;
        }

        public event NowGraphicsUpdateEventHandler OnGraphicsUpdate;
        public event NowChannelOpenEventHandler OnChannelOpen;

        public NowSettings Settings { get; }
        public NowShareeAuth Auth { get; } = new NowShareeAuth();
        public NowCapabilities Capabilities { get; } = new NowCapabilities();
        public NowCodec Codec { get; } = new NowCodec();
        public NowKeyboard Keyboard { get; } = new NowKeyboard();
        public uint SurfaceWidth { get; private set; }
        public uint SurfaceHeight { get; private set; }

        /// <summary>
        /// Without the engine no host can be reached.
        /// </summary>
        public bool Connect(string hostname)
        {
            return false;
        }

        public void Start()
        {
        }

        public void SendMouseEvent(byte flags, int x, int y)
        {
        }

        public void SendScrollEvent(byte flags, int x, int y)
        {
        }

        public void SendUnicodeEvent(byte flags, byte[] code)
        {
        }

        public void SendActionEvent(NowInputActionFlags flags, NowInputAction action)
        {
        }

        public void Dispose()
        {
        }
    }

    public class NowShareeAuth
    {
        /// <summary>
        /// Asked for an authentication method when the host starts authenticating.
        /// </summary>
        public event Func<NowAuth, bool> OnAuthBegin;
    }

    public class NowAuth
    {
        public NowAuthType Type { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public NowPfp Pfp { get; } = new NowPfp();

        public bool IsSupported(NowAuthType type)
        {
            return false;
        }

        public void Init()
        {
        }
    }

    public class NowPfp
    {
        public string FriendlyName { get; set; }
        public string FriendlyText { get; set; }
    }

    public struct NowOsInfo
    {
        public NowOsType osType;
    }

    public class NowSystemCapset
    {
        public NowOsInfo osInfo;
    }

    public struct NowInputActionDef
    {
        public NowInputActionFlags flags;
    }

    public class NowCapabilities
    {
        public NowSystemCapset GetSystemRemoteCapset()
        {
            return null;
        }

        public NowInputActionDef? GetInputActionDef(NowInputAction action)
        {
            return null;
        }
    }

    public class NowCodec
    {
        public void SetSize(uint width, uint height)
        {
        }

        public void Decode(IntPtr destination, uint stride, uint x, uint y, uint width, uint height, IntPtr buffer, uint bufferSize, uint codecId)
        {
        }
    }

    public class NowKeyboard
    {
        public void Input(uint code)
        {
        }
    }
}
