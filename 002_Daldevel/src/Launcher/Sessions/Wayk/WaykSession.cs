/*
 * Runs one remote-control session through a NowSharee, feeding it mouse, keyboard, Unicode and
 * Ctrl+Alt+Del input and drawing its screen updates into the attached renderer. The sharee is
 * created in InitializeCore, started in StartCore, connected in ConnectCore and disposed in
 * UninitializeCore, so the base session must drive these steps in that order. ConnectCore also
 * picks the authentication method and wires the graphics and channel events. When a file transfer
 * channel opens, its events keep a dictionary of WaykFileTransfer wrappers in step with the native
 * transfer sessions and announce each new one through OnNewFileTransfer.
 */
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Input;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Rendering;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using System;
using System.Collections.Generic;

namespace Daldevel.Launcher.Sessions.Wayk
{
    [SessionType(Api.SessionType.Wayk)]
    public class WaykSession : InternalSession, IRenderedSession, IMouseSession, IMultiPlatformSession, ISendCtrlAltDeleteSession, IFileTransferSession, IVirtualKeyCodeSession
    {
        /// <summary>
        /// Mouse bits that GetMouseFlags combines: one bit per button, plus a high bit that marks
        /// the event as a press.
        /// </summary>
        private const int MouseButton1Flag = 0x1;
        private const int MouseButton2Flag = 0x2;
        private const int MouseButton3Flag = 0x4;
        private const int MouseDownFlag = 0x8000;

        /// <summary>
        /// Keyboard bits that are ORed onto the virtual key code before it goes to
        /// Sharee.Keyboard.Input: one marks an extended key and one marks a key press.
        /// </summary>
        private const uint KeyboardExtendedFlag = 0x100;
        private const uint KeyboardDownFlag = 0x10000;
        /// <summary>
        /// Key code that never gets the extended bit, even when the caller reports the key as
        /// extended.
        /// </summary>
        private const uint NonExtendedVirtualKeyCode = 161;

        /// <summary>
        /// Loads the license once per process, before the first WaykSession is used.
        /// </summary>
        static WaykSession()
        {
            var loadLicenseResult  = NowApp.Instance.LoadLicense();
        }

        /// <summary>
        /// Maps each native transfer session to its wrapper, so that repeated channel events for
        /// one session update the same WaykFileTransfer object.
        /// </summary>
        public Dictionary<NowFileTransferSession, WaykFileTransfer> WaykFileTransferSessions = new Dictionary<NowFileTransferSession, WaykFileTransfer>();

        /// <summary>
        /// Null until InitializeCore runs, and set back to null when Connect fails.
        /// </summary>
        NowSharee Sharee;
        
        /// <summary>
        /// Stays null until the remote side opens a file transfer channel. CreateFileTransfer
        /// throws while it is null.
        /// </summary>
        public NowFileTransferChannel FileTransferChannel = null;

        /// <summary>
        /// Keeps the typed settings. The SessionSettings override returns this same object to the
        /// base class.
        /// </summary>
        protected WaykSession(WaykSettings settings)
            : base(settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Must be assigned before ConnectCore, which resizes it and decodes graphics updates into
        /// its buffer.
        /// </summary>
        public IRenderer Renderer { get; set; }
        
        public override SessionSettings SessionSettings => Settings;
        
        public WaykSettings Settings { get; private set; }
        public SessionPlatform SessionPlatform
        {
            get
            {
                // A missing system capset gives a null OS type, so the default branch returns
                // Unknown. A known OS maps to a platform only while the session is connected.
                switch (Sharee.Capabilities.GetSystemRemoteCapset()?.osInfo.osType)
                {
                    case NowOsType.Windows: return IsConnected ? SessionPlatform.Windows : SessionPlatform.Unknown;
                    case NowOsType.macOS: return IsConnected ? SessionPlatform.MacOS : SessionPlatform.Unknown;
                    case NowOsType.Linux: return IsConnected ? SessionPlatform.Linux : SessionPlatform.Unknown;
                    default: return SessionPlatform.Unknown;
                }
            }
        }

        /// <summary>
        /// Relies on the order of SessionState values: anything after Connecting and before
        /// Closing counts as connected.
        /// </summary>
        private bool IsConnected => State > SessionState.Connecting && State < SessionState.Closing;

        /// <summary>
        /// False when the session is not connected, when the remote side has no Ctrl+Alt+Del action
        /// definition, or when that definition carries the Disabled flag.
        /// </summary>
        public bool CanSendCtrlAltDelete
        {
            get
            {
                if (!IsConnected)
                {
                    return false;
                }

                var ctrlAltDelDef = Sharee.Capabilities.GetInputActionDef(NowInputAction.CtrlAltDel);
                if (ctrlAltDelDef is null)
                {
                    return false;
                }

                return IsConnected && !ctrlAltDelDef.Value.flags.HasFlag(NowInputActionFlags.Disabled);
            }
        }

        public event OnNewFileTransferEventHandler OnNewFileTransfer;

        public bool HandleMouseDown(MouseButtons buttons, MouseButtons button, int x, int y)
        {
            if (!IsConnected)
            {
                return false;
            }

            // Whether the event counts as a press comes from whether any button is still held, not
            // from the button argument.
            Sharee.SendMouseEvent((byte)GetMouseFlags(buttons, buttons != MouseButtons.None), x, y);
            return true;
        }

        public bool HandleMouseMove(MouseButtons buttons, int x, int y)
        {
            if (!IsConnected)
            {
                return false;
            }

            Sharee.SendMouseEvent((byte)GetMouseFlags(buttons, buttons != MouseButtons.None), x, y);
            return true;
        }

        public bool HandleMouseScroll(MouseButtons buttons, int x, int y, int delta)
        {
            if (!IsConnected)
            {
                return false;
            }

            // The pointer coordinates are not sent. The second argument is fixed at 0, and the
            // wheel delta is passed through unchanged.
            Sharee.SendScrollEvent((byte)GetMouseFlags(buttons, buttons != MouseButtons.None), 0, delta);
            return true;
        }

        public bool HandleMouseUp(MouseButtons buttons, MouseButtons button, int x, int y)
        {
            if (!IsConnected)
            {
                return false;
            }

            Sharee.SendMouseEvent((byte)GetMouseFlags(buttons, buttons != MouseButtons.None), x, y);
            return true;
        }

        /// <summary>
        /// Input is silently dropped while the session is not connected.
        /// </summary>
        public void SendUnicodeEvent(byte flag, byte[] code)
        {
            if (!IsConnected)
            {
                return;
            }

            Sharee.SendUnicodeEvent(flag, code);
        }

        protected override Result ConnectCore()
        {
            // The edits are made between EditEnter and EditLeave, and only afterwards is the
            // service started, so it starts with on-demand mode already enabled.
            NowDen.Instance.EditEnter();
            NowDen.Instance.Url = @"wss://den.wayk.net";
            NowDen.Instance.Enabled = true;
            NowDen.Instance.OnDemand = true;
            NowDen.Instance.EditLeave();
            NowDen.Instance.Start();

            // Tries the preferred method first, but only if the remote side supports it. Otherwise
            // it falls back in the order Secure Remote Password, PFP, SRD. Returning false means
            // no supported method was set up.
            Sharee.Auth.OnAuthBegin += auth =>
            {
                switch (Settings.PreferredAuthType)
                {
                    case WaykAuthType.PFP:
                        if (auth.IsSupported(NowAuthType.Pfp))
                        {
                            return SetPfpAuth(auth);
                        }
                        break;
                    case WaykAuthType.SecurePassword:
                        if (auth.IsSupported(NowAuthType.SecureRemotePassword))
                        {
                            return SetSecureRemotePasswordAuth(auth);
                        }
                        break;
                    case WaykAuthType.SrdSpake2:
                        if (auth.IsSupported(NowAuthType.Srd))
                        {
                            return SetSrdAuth(auth);
                        }
                        break;
                }

                //Fallback to Secure Remote Password
                if (auth.IsSupported(NowAuthType.SecureRemotePassword))
                {
                    return SetSecureRemotePasswordAuth(auth);
                }
                else if (auth.IsSupported(NowAuthType.Pfp))
                { 
                    return SetPfpAuth(auth);
                }
                else if (auth.IsSupported(NowAuthType.Srd))
                {
                    return SetSrdAuth(auth);
                }

                return false;
            };

            // Hooked before Connect so that a file transfer channel opened during the connection
            // is not missed.
            Sharee.OnChannelOpen += Sharee_OnChannelOpen;

            if (!Sharee.Connect(Settings.Hostname))
            {
                // On failure the sharee is disposed and cleared, and an error result with code 0
                // is returned without calling the base ConnectCore.
                Sharee.Dispose();
                Sharee = null;
                return Result.FromError(MsgResources.ConnectionFailed, string.Format(MsgResources.UnableToConnectToHostX, Settings.Hostname), 0);
            }

            // Each update is decoded straight into the renderer's buffer at the given rectangle,
            // using the renderer's stride. Only that rectangle is then invalidated.
            Sharee.OnGraphicsUpdate += (sharee, args) =>
                    {
                        sharee.Codec.Decode(this.Renderer.Buffer, (uint)Renderer.Stride, (uint)args.X, (uint)args.Y, (uint)args.Width, (uint)args.Height, args.Buffer, args.BufferSize, args.CodecId);
                        this.Renderer.Invalidate(args.X, args.Y, args.Width, args.Height);
                    };

            // The codec and the renderer are both sized to the remote surface, so decoded
            // rectangles fall inside the renderer buffer.
            Sharee.Codec.SetSize(Sharee.SurfaceWidth, Sharee.SurfaceHeight);
            Renderer.Resize((int)Sharee.SurfaceWidth, (int)Sharee.SurfaceHeight);

            return base.ConnectCore();
        }
        
        private void Sharee_OnChannelOpen(NowSharee sharee, NowChannel channel)
        {
            // Other channel types are ignored. A later file transfer channel replaces the stored
            // one, and the update handler then skips events from the earlier channel.
            if (channel is NowFileTransferChannel openedChannel)
            {
                FileTransferChannel = openedChannel;
                FileTransferChannel.Start();

                FileTransferChannel.OnFinish += FileTransferChannel_OnFinish;
                FileTransferChannel.OnCancel += FileTransferChannel_OnCancel;
                FileTransferChannel.OnUpdate += FileTransferChannel_OnUpdate;
            }
        }

        private void FileTransferChannel_OnUpdate(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            if (sender != FileTransferChannel)
            {
                return;
            }

            // A session first seen here, for example one that the remote side started, gets a
            // wrapper that is registered and announced. Every update then copies the current sizes
            // onto the wrapper.
            if (!this.WaykFileTransferSessions.TryGetValue(session, out var waykFileTransfer))
            {
                waykFileTransfer = new WaykFileTransfer(this.FileTransferChannel, session);
                this.WaykFileTransferSessions.Add(session, waykFileTransfer);
                this.OnNewFileTransfer?.Invoke(waykFileTransfer);
            }

            waykFileTransfer.FileSize = session.FileSize;
            waykFileTransfer.TransferedSize = session.TransferSize;
        }

        private void FileTransferChannel_OnCancel(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            // Sessions that have no wrapper are ignored through the null-conditional call.
            this.WaykFileTransferSessions.TryGetValue(session, out var waykFileTransfer);
            waykFileTransfer?.HandleCancel();
        }

        private void FileTransferChannel_OnFinish(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            this.WaykFileTransferSessions.TryGetValue(session, out var waykFileTransfer);
            waykFileTransfer?.HandleCompleted();
        }

        protected override Result InitializeCore()
        {
            // The target hostname is also passed to Connect in ConnectCore.
            Sharee = new NowSharee(new NowSettings()
            {
                TargetHostname = Settings.Hostname
            });

            return base.InitializeCore();
        }

        protected override Result StartCore()
        {
            Sharee.Start();
            return base.StartCore();
        }
        
        protected override Result UninitializeCore()
        {
            // A failed connect has already disposed and cleared the sharee.
            if (Sharee != null)
            {
                Sharee.Dispose();
            }

            return base.UninitializeCore();
        }

        /// <summary>
        /// Maps each held button to its bit independently. For example, Left | Middle gives 0x1 |
        /// 0x4 = 0x5.
        /// </summary>
        private int GetMouseButtonFlags(MouseButtons button)
        {
            int flags = 0;

            if (button.HasFlag(MouseButtons.Left))
            {
                flags |= MouseButton1Flag;
            }

            if (button.HasFlag(MouseButtons.Right))
            {
                flags |= MouseButton2Flag;
            }

            if (button.HasFlag(MouseButtons.Middle))
            {
                flags |= MouseButton3Flag;
            }

            return flags;
        }
        
        /// <summary>
        /// Adds the press bit to the button bits. For example, Left held gives 0x8000 | 0x1 =
        /// 0x8001, and no buttons gives 0.
        /// </summary>
        private int GetMouseFlags(MouseButtons buttons, bool down)
        {
            return (down ? MouseDownFlag : 0) | GetMouseButtonFlags(buttons);
        }

        private bool SetPfpAuth(NowAuth auth)
        {
            auth.Type = NowAuthType.Pfp;
            auth.Init();

            // Blocks this thread until the UI prompt, which runs on the main thread, returns a
            // result. A null result fails the authentication.
            WaykPfpResult waykPfpResult = LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => LauncherApp.Current.Get<UIManager>().GetWaykPromptForPermissionAsync()).Result;
            if (waykPfpResult == null)
            {
                return false;
            }

            // Missing prompt values are sent as empty strings rather than null.
            auth.Pfp.FriendlyName = waykPfpResult.FriendlyName ?? string.Empty;
            auth.Pfp.FriendlyText = waykPfpResult.FriendlyText ?? string.Empty;
            return true;
        }

        private bool SetSrdAuth(NowAuth auth)
        {
            auth.Type = NowAuthType.Srd;
            // A null username or password is replaced by an empty string before Init.
            auth.Username = Settings.Username ?? string.Empty;
            auth.Password = SecureStringHelper.ToString(Settings.Password) ?? string.Empty;
            auth.Init();
            return true;
        }
        
        private bool SetSecureRemotePasswordAuth(NowAuth auth)
        {
            auth.Password = SecureStringHelper.ToString(Settings.Password) ?? string.Empty;
            auth.Type = NowAuthType.SecureRemotePassword;
            auth.Init();
            return true;
        }

        /// <summary>
        /// Sends the action with no flags. Unlike the input handlers, it does not check the
        /// connection state itself.
        /// </summary>
        public void SendCtrlAltDelete()
        {
            Sharee.SendActionEvent(NowInputActionFlags.None, NowInputAction.CtrlAltDel);
        }

        public IFileTransfer CreateFileTransfer(string fileName)
        {
            // A blank name returns null. A missing channel and a failed TryCreate both throw.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }
            else if (this.FileTransferChannel == null)
            {
                throw new Exception("Wayk file transfer channel not opened");
            }

            if (this.FileTransferChannel.TryCreate(fileName, out var nowFileTransferSession))
            {
                var waykFileTransfer = new WaykFileTransfer(this.FileTransferChannel, nowFileTransferSession);
                // Registered before the event is raised, so a later update for this session finds
                // the wrapper and does not announce it a second time. Dictionary.Add throws if the
                // session is already a key.
                this.WaykFileTransferSessions.Add(nowFileTransferSession, waykFileTransfer);
                this.OnNewFileTransfer?.Invoke(waykFileTransfer);
                return waykFileTransfer;
            }

            throw new Exception("Failed to create file transfer session in wayk file transfer channel");
        }

        public bool HandleVirtualKeyCodeDown(uint virtualKeyCode, bool extended)
        {
            if (!IsConnected)
            {
                return false;
            }

            uint code = virtualKeyCode;

            // For example, code 0x25 with extended true becomes 0x125, and the press bit then
            // makes it 0x10125. Code 161 stays 161 even when extended is true.
            if (extended && virtualKeyCode != NonExtendedVirtualKeyCode)
            {
                code |= KeyboardExtendedFlag;
            }

            Sharee.Keyboard.Input(code | KeyboardDownFlag);
            return true;
        }

        public bool HandleVirtualKeyCodeUp(uint virtualKeyCode, bool extended)
        {
            if (!IsConnected)
            {
                return false;
            }

            uint code = virtualKeyCode;

            if (extended && virtualKeyCode != NonExtendedVirtualKeyCode)
            {
                code |= KeyboardExtendedFlag;
            }

            // Uses the same extended-bit rule as HandleVirtualKeyCodeDown but leaves out the press
            // bit, so the key is sent as released.
            Sharee.Keyboard.Input(code);
            return true;
        }
    }
}
