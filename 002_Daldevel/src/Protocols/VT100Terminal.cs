using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Daldevel.Utils;
using System.Text;
using System.Threading.Tasks;
using System.Security;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Subclasses supply Connect, Disconnect, the tunnel lists, Protocol and the smart-card
    /// members, and are expected to set TerminalContext; nearly every method here passes
    /// paintContext, TerminalContext or both to native code.
    /// </summary>
    public abstract class VT100Terminal : Control, IVT100Terminal
    {
        private const int SCROLL_END = 7;
        private const int SCROLL_LINE_DOWN = 1;
        private const int SCROLL_LINE_UP = 0;
        private const int SCROLL_PAGE_DOWN = 3;
        private const int SCROLL_PAGE_UP = 2;
        private const int SCROLL_TOP = 6;
        /// <summary>
        /// These WM_* values are standard Win32 message identifiers matched against Message.Msg in
        /// WndProc.
        /// </summary>
        private const int WM_ERASEBKGND = 20;
        private const int WM_HSCROLL = 276;
        private const int WM_KEYDOWN = 256;
        private const int WM_KEYUP = 257;
        private const int WM_CHAR = 258;
        private const int WM_DEADCHAR = 259;
        private const int WM_SYSKEYDOWN = 260;
        private const int WM_SYSKEYUP = 261;
        private const int WM_SYSCHAR = 262;
        private const int WM_SYSDEADCHAR = 263;
        private const int WM_LBUTTONDBLCLK = 515;
        private const int WM_LBUTTONDOWN = 513;
        private const int WM_LBUTTONUP = 514;
        private const int WM_MBUTTONDBLCLK = 521;
        private const int WM_MBUTTONDOWN = 519;
        private const int WM_MBUTTONUP = 520;
        private const int WM_MOUSEMOVE = 512;
        private const int WM_MOUSEWHEEL = 522;
        private const int WM_RBUTTONDBLCLK = 518;
        private const int WM_RBUTTONDOWN = 516;
        private const int WM_RBUTTONUP = 517;
        private const int WM_TIMER = 275;
        private const int WM_VSCROLL = 277;

        /// <summary>
        /// addressFamily and internetProtocol are kept in step: setting either property also
        /// rewrites the other field.
        /// </summary>
        private AddressFamily addressFamily;
        /// <summary>
        /// Holds only the first exception given to RecordCallbackException; later ones are dropped.
        /// </summary>
        private Exception callbackException;
        private bool cursorBlink;
        private CursorType cursorType;
        private bool disposed;
        private int fontHeight;
        private bool fontIsBold;
        private string fontName;
        private FontQuality fontQuality;
        private NetworkFamilyHint internetProtocol;
        private System.IO.StreamWriter logFile;
        private LogOverwriteResponse logOverwrite;
        private MouseType mouseType;
        /// <summary>
        /// Set by CloseNativeContext so that FireDisconnected also raises NativeClosed.
        /// </summary>
        private bool isNativeClosing;
        /// <summary>
        /// True while a delayed alternate-screen resize is pending; while set, OnNewData skips
        /// redraws and OnSizeChanged stops after the base call.
        /// </summary>
        private bool isResizing;
        /// <summary>
        /// Native renderer handle created in Initialize and released and zeroed in Dispose; every
        /// display setter passes it to the renderer.
        /// </summary>
        private IntPtr paintContext;
        private bool preserveFormatingOnCopy;
        private bool resetScrollOnDisplay;
        /// <summary>
        /// FIFO of CommandSequence objects; the head is the one that has been handed to the native
        /// session and is awaiting OnSequenceComplete.
        /// </summary>
        private Queue sequenceQueue;
        private string wordDelimiterString;

        protected VT100Terminal()
        {
            Initialize();
        }

        public event EventHandler Beep;
        public event EventHandler Connected;
        public event SessionTimeEventHandler CurrentPlayTime;
        public event EventHandler Disconnected;
        public event LogEventHandler Log;
        public event LogOverwriteEventHandler LogOverwrite;
        public event EventHandler NativeClosed;
        public event NeedSecretStringHandler NeedJumpHostKeyPassword;
        public event NeedSecretStringHandler NeedJumpHostPassword;
        public event NeedStringHandler NeedJumpHostUser;
        public event NeedSecretStringHandler NeedKeyPassword;
        public event NeedSecretStringHandler NeedPassword;
        public event NeedSecretStringHandler NeedProxyPassword;
        public event NeedStringHandler NeedUser;
        public event EventHandler NewRecordData;
        public event PlaySizeChangeHandler PlaySizeChanged;
        public event EventHandler PlayStopped;
        public event SessionTimeEventHandler RecordEndTime;
        public event EventHandler SequenceComplete;
        public event SshInteractiveHandler SshInteractive;
        public event SshIsServerKnownHandler SshIsServerKnown;
        public event SshServerAuthenticationHandler SshServerAuthentication;

		/// <summary>
		/// Name, Unspec and any unlisted value all become IPV_ANY, while Ipv4 and Ipv6 become the
		/// FORCE_ variants; setting Ipv4 and then reading InternetProtocol gives FORCE_IPV4.
		/// </summary>
		public AddressFamily AddressFamily
		{
			set
			{
				addressFamily = value;
				switch (value)
				{
					default:
					case AddressFamily.Name:
						{
							internetProtocol = NetworkFamilyHint.IPV_ANY;
							break;
						}
					case AddressFamily.Ipv4:
						{
							internetProtocol = NetworkFamilyHint.FORCE_IPV4;
							break;
						}					
					case AddressFamily.Ipv6:
						{
							internetProtocol = NetworkFamilyHint.FORCE_IPV6;
							break;
						}
					case AddressFamily.Unspec:
						{
							internetProtocol = NetworkFamilyHint.IPV_ANY;
							break;
						}
				} 
			}
			get
			{
				return(addressFamily); 
			}
		}
		public bool AgentFwd { get; set; }
		
		public bool ApplicationCursorKeys { get; set; }
        public bool ApplicationKeypad { get; set; }
        public bool AutoWrapMode { get; set; }
		public bool BackspaceIsDelete { get; set; }

		public bool CRImpliesLF { get; set; }

		/// <summary>
		/// Views slot 5 of TerminalColors; the setter updates both the array and renderer slot 5,
		/// and the getter reads only the array.
		/// </summary>
		public Color CursorBackground
		{
            set
			{
				TerminalColors[5] = value;
                TerminalNativeRenderAPI.SetColor (paintContext, 5, value.ToArgb());
			}
			
			get
			{
				return(TerminalColors[5]);
			}
		}

		/// <summary>
		/// ConfigCursor takes cursor type and blink together, so this setter resends the current
		/// cursorType along with the new blink flag as 1 or 0.
		/// </summary>
		public bool CursorBlink 
		{ 
			set
			{
				cursorBlink = value;
                TerminalNativeRenderAPI.ConfigCursor (paintContext, (int)cursorType, value ? 1 : 0);
			}
			
			get
			{
				return(cursorBlink);
			}
		}

		public Color CursorForeground
		{
			set
			{
				TerminalColors[4] = value;
                TerminalNativeRenderAPI.SetColor (paintContext, 4, value.ToArgb());
			}
			
			get
			{
				return(TerminalColors[4]);
			}
		}

		/// <summary>
		/// Mirror of CursorBlink: sends the new type with the stored blink flag.
		/// </summary>
		public CursorType CursorType
		{
			set
			{
				cursorType = value;
                TerminalNativeRenderAPI.ConfigCursor (paintContext, (int)value, cursorBlink ? 1 : 0);
			}
			
			get
			{
				return (cursorType);
			}
		}

		/// <summary>
		/// Views slot 2 of TerminalColors, kept in step with renderer slot 2 the same way as
		/// CursorBackground.
		/// </summary>
		public Color DefaultBackground
		{
			set
			{
				TerminalColors[2] = value;
                TerminalNativeRenderAPI.SetColor (paintContext, 2, value.ToArgb());				
			}
			
			get
			{
				return(TerminalColors[2]);
			}
		}

		/// <summary>
		/// Views slot 0 of TerminalColors, kept in step with renderer slot 0.
		/// </summary>
		public Color DefaultForeground
		{
			set
			{
				TerminalColors[0] = value;
                TerminalNativeRenderAPI.SetColor (paintContext, 0, value.ToArgb());
			}
			
			get
			{
				return(TerminalColors[0]);
			}
		}

		public bool DisableControlWheel { get; set; }

        public CompletionCode DisconnectionReason { get; protected set; }

        /// <summary>
        /// The string is converted to a native UTF-8 buffer for SetDelimiters and that buffer is
        /// freed as soon as the call returns; the getter returns the managed string kept in
        /// wordDelimiterString.
        /// </summary>
        public string DoubleClickDelimiters
        {
            set
            {
                wordDelimiterString = value;
                IntPtr wordDelimiters = DaldevelProtocolsHelper.NativeUtf8FromString(wordDelimiterString);
                TerminalNativeRenderAPI.SetDelimiters(paintContext, wordDelimiters);
                DaldevelProtocolsHelper.FreeNativeUtf8(wordDelimiters);
            }
            get
            {
                return(wordDelimiterString);
            }
		}

		public string ExpectedPasswordPrompt { get; set; }
		public string ExpectedUserPrompt { get; set; }
		public bool GssapiAuthentication { get; set; }
		public bool GssapiDelegation { get; set; }
		public string Host { get; set; }
		public bool IgnoreSubstituteCharacter { get; set; }		
		public bool InteractiveAuthOnTerminal { get; set; }		

		/// <summary>
		/// Reverse mapping of AddressFamily: PREFER_ and FORCE_ values for one family land on the
		/// same AddressFamily, and IPV_ANY or any other value gives Unspec. For example, setting
		/// PREFER_IPV6 makes AddressFamily read Ipv6, and writing Ipv6 back through AddressFamily
		/// turns InternetProtocol into FORCE_IPV6.
		/// </summary>
		public NetworkFamilyHint InternetProtocol 
		{ 
			set
			{
				internetProtocol = value;
				switch (value)
				{
					case NetworkFamilyHint.IPV_ANY:
						{
							addressFamily = AddressFamily.Unspec;
							break;
						}
					case NetworkFamilyHint.PREFER_IPV4:
						{
							addressFamily = AddressFamily.Ipv4;
							break;
						}
					case NetworkFamilyHint.PREFER_IPV6:
						{
							addressFamily = AddressFamily.Ipv6;
							break;
						}
					case NetworkFamilyHint.FORCE_IPV4:
						{
							addressFamily = AddressFamily.Ipv4;
							break;
						}
					case NetworkFamilyHint.FORCE_IPV6:
						{
							addressFamily = AddressFamily.Ipv6;
							break;
						}
					default:
						{
							addressFamily = AddressFamily.Unspec;
							break;
						}
				} 
			}
			
			get
			{
				return(internetProtocol);
			}
		}

		public bool IsRecording { get; set; }
		public string JumpHostName { get; set; }
		public SecretString JumpHostPassword { get; set; }
		public int JumpHostPort { get; set; }
		public string JumpHostPublicKeyData { get; set; }
		public string JumpHostPublicKeyFilePath { get; set; }
		public SecretString JumpHostPublicKeyPassword { get; set; }
		public string JumpHostUser { get; set; }

		public abstract Tunnel[] DynamicTunnels { get; set; }

		public bool LFImpliesCR { get; set; }
		public string LineCodePage { get; set; }
		public abstract Tunnel[] LocalTunnels { get; set; }		
		public KeyType LinuxFunctionKeys { get; set; }
		public TriState LocalEcho { get; set; }

		public LogContentType LogContentType { get; set; }
		public string LogFileName { get; set; }
		public bool LogToTerminal { get; set; }
		/// <summary>
		/// Stores the mouse mode and sends its integer value to the renderer.
		/// </summary>
		public MouseType MouseIsXterm
		{ 
			set
			{
				mouseType = value;
                TerminalNativeRenderAPI.SetMouseType (paintContext, (int)mouseType);
			}
			
			get
			{
				return(mouseType);
			}
		}
		
        public bool NoApplicationKeys { get; set; }
        
        public bool NoDBackspace { get; set; }

        public abstract NativeSshProtocol Protocol { get; set; }

        public SecretString Password { get; set; }

		public int PingInterval { get; set; }
		public string PingText { get; set; }
		public string PlaybackPath { get; set; }
		public int PlayerMaxIdle { get; set;}
		public long PlayerTotalTime { get; protected set; }
		public int Port { get; set; }

		/// <summary>
		/// Unlike the other display setters this one also passes TerminalContext, with the flag as
		/// byte 1 or 0.
		/// </summary>
		public bool PreserveFormatingOnCopy
		{ 
			set
			{
				preserveFormatingOnCopy = value;
				
				TerminalNativeRenderAPI.SetSelectionMode(paintContext, TerminalContext, (byte) (preserveFormatingOnCopy ? 1 : 0));								
			}
			get
			{
				return(preserveFormatingOnCopy);
			}
		}
		
		public string ProxyConnectCommand { get; set; }
		public int ProxyDnsLookup { get; set; }
		public string ProxyExclusion { get; set; }
		public string ProxyHost { get; set; }
		public bool ProxyIncludeLocal { get; set; }
		public SecretString ProxyPassword { get; set; }
		public int ProxyPort { get; set; }
		public int ProxyType { get; set; }
		public string ProxyUser { get; set; }
		public string PublicKeyData { get; set; }
		public string PublicKeyFilePath { get; set; }
		public SecretString PublicKeyPassword { get; set; }
		public string RecordPath { get; set; }
		public long RecordTime { get; protected set; }
		public abstract Tunnel[] RemoteTunnels { get; set; }
		public string RemoteCommand { get; set; }

		/// <summary>
		/// The flag goes to the renderer as 1 or 0; Initialize sets it to true.
		/// </summary>
		public bool ResetScrollOnDisplay 
		{ 
			set
			{
				resetScrollOnDisplay = value;
								
				TerminalNativeRenderAPI.SetScrollReset (paintContext, value ? 1 : 0);
			}
			get
			{
				return(resetScrollOnDisplay);
			}
		}
		
		public bool RXVTHomeEnd { get; set; }

		public int ScrollbackLines { get; set; }
		public CompletionCode SequenceResult { get; protected set; }
		
		public int SerialDataBits { get; set; }
		public SerialFlowControl SerialFlowControl { get; set; }
		public string SerialLine { get; set;  }
		public SerialParity SerialParity { get; set; }
		public int SerialSpeed { get; set; }
		public int SerialStopHalfbits { get; set; }

        public bool SkipEnvironmentVariableSetup { get; set; }

        public string SmartCardCertificateId { get; set; }

        public string SmartCardCertificatePublicKey { get; set; }

        public string SmartCardCertificateThumbprint { get; set; }

		public bool SshNoShell { get; set; }

		public ConnectionState State { get; protected set; }
		
		public bool TcpKeepAlive { get; set; }

        /// <summary>
        /// 22-entry palette built in Initialize. Slots 0, 2, 4 and 5 are exposed through the
        /// default and cursor colour properties; writing an element directly changes only the array
        /// until ApplyColors pushes it.
        /// </summary>
        public Color[] TerminalColors { get; private set; }

		public TerminalError TerminalError { get; protected set; }

		/// <summary>
		/// Each of the four font setters stores its one value and then resends name, height,
		/// quality and bold together, so the renderer always gets the full current font. In
		/// Initialize the name is set while fontHeight is still 0, and the following
		/// TerminalFontHeight = 12 sends the complete font.
		/// </summary>
		public int TerminalFontHeight
		{ 
			set
			{
				fontHeight = value;

                TerminalNativeRenderAPI.ConfigFont (paintContext, fontName, fontHeight, (int)fontQuality, fontIsBold ? 1 : 0);	
			}
			
			get
			{
				return(fontHeight);
			}
		}

		public bool TerminalFontIsBold
		{ 
			set
			{
				fontIsBold = value;

                TerminalNativeRenderAPI.ConfigFont (paintContext, fontName, fontHeight, (int)fontQuality, fontIsBold ? 1 : 0);	
			}
			
			get
			{
				return(fontIsBold);
			}
		}

		public string TerminalFontName
		{ 
			set
			{
				fontName = value;

                TerminalNativeRenderAPI.ConfigFont (paintContext, fontName, fontHeight, (int)fontQuality, fontIsBold ? 1 : 0);	
			}
			
			get
			{
				return(fontName);
			}
		}

		public FontQuality TerminalFontQuality
		{ 
			set
			{
				fontQuality = value;

                TerminalNativeRenderAPI.ConfigFont (paintContext, fontName, fontHeight, (int)fontQuality, fontIsBold ? 1 : 0);	
			}
			
			get
			{
				return(fontQuality);
			}
		}

		public string TerminalType { get; set; }
		public bool TryAgent { get; set; }
		public bool TrySmartCardCertificateAuthentication { get; set; }
		public string User { get; set; }

        /// <summary>
        /// true stores level 2 and false stores level 1; the getter is true for any level above 1,
        /// so VerboseLevel 3 reads true and 0 reads false.
        /// </summary>
        public bool Verbose 
        {
            set
            {
                VerboseLevel = (value ? 2 : 1);
            }

            get
            {
                return VerboseLevel > 1;
            }
        }
        public int VerboseLevel { get; set; }

		protected SyntaxColoring SyntaxColoring { get; set; }

        public string X11AuthFile { get; set; }
        public X11AuthType X11AuthType { get; set; }
        public string X11Display { get; set; }
		public bool X11Forward { get; set; }

        protected bool CursorVisible { get; set; }

        protected bool IsDisconnectedFired { get; set; }

        protected bool IsAltScreen { get; set; }

        protected object Mutex { get; set; }

        /// <summary>
        /// Native session handle; IntPtr.Zero means no session, which OnNewData and RecordStop
        /// check before using it.
        /// </summary>
        protected IntPtr TerminalContext { get; set; }

        public abstract void ClearSmartCardCertificateInformation();

        public abstract bool Connect();

        public abstract void Disconnect();

        public abstract void DisplaySmartCardCertificate();

        public abstract void SendBreak();

        public abstract void SendSignal(Signal signal);

        public abstract void SetSmartCardCertificate(SetSmartCardCertificateMethod certificateType);

        /// <summary>
        /// Also reached from the Clear Scrollback context-menu item through the private
        /// ClearScrollback handler.
        /// </summary>
        public void ClearScrollBack()
		{
            TerminalNativeAPI.ClearScrollback (TerminalContext);
		}

        /// <summary>
        /// The flag is set before Disconnect so that any FireDisconnected call from then on raises
        /// NativeClosed as well as Disconnected.
        /// </summary>
        public void CloseNativeContext()
        {
			isNativeClosing = true;
			Disconnect();
        }

		/// <summary>
		/// The renderer copies the whole buffer onto the system clipboard and the text is read back
		/// from there, so this replaces whatever the clipboard held before.
		/// </summary>
		public string CopyTerminalOutput()
		{
            TerminalNativeRenderAPI.CopyAll (paintContext, TerminalContext);
			return(Clipboard.GetText());
		}

        /// <summary>
        /// The native result -7 becomes IndexOutOfRangeException and -2 becomes
        /// OutOfMemoryException; any other result returns normally.
        /// </summary>
        public void JoinGroup(int group)
        {
            int result = TerminalNativeAPI.JoinGroup (TerminalContext, group);
            
            if (result == -7)
			{
				throw new System.IndexOutOfRangeException();
			}
            else if (result == -2)
			{
                throw new System.OutOfMemoryException();
			}
        }

        public void LeaveGroup()
        {
            TerminalNativeAPI.LeaveGroup (TerminalContext);
        }

        /// <summary>
        /// Builds a new menu with the same items, order and handlers as Initialize, asking
        /// getLocalized for each label and falling back to the English text when it returns null or
        /// an empty string; the new menu replaces the current ContextMenu.
        /// </summary>
        public void LocalizeContextMenu(GetLocalizedStringDelegate getLocalized)
		{
			string localizedString;
			ContextMenu contextMenu = new ContextMenu();
			
			localizedString = getLocalized("mnuCopy");
			contextMenu.MenuItems.Add((String.IsNullOrEmpty(localizedString) ? "Copy" : localizedString), new EventHandler(this.Copy));
			
			localizedString = getLocalized("mnuCopyAllToClipboard");
			contextMenu.MenuItems.Add((String.IsNullOrEmpty(localizedString) ? "Copy All" : localizedString), new EventHandler(this.CopyAll));
			
			localizedString = getLocalized("mnuPaste");
			contextMenu.MenuItems.Add((String.IsNullOrEmpty(localizedString) ? "Paste" : localizedString), new EventHandler(this.Paste));

			contextMenu.MenuItems.Add("-");
			
			localizedString = getLocalized("mnuResetTerminal");
			contextMenu.MenuItems.Add((String.IsNullOrEmpty(localizedString) ? "Reset" : localizedString), new EventHandler(this.Reset));

			localizedString = getLocalized("mnuClearScrollback");
			contextMenu.MenuItems.Add((String.IsNullOrEmpty(localizedString) ? "Clear Scrollback" : localizedString), new EventHandler(this.ClearScrollback));
			
			this.ContextMenu = contextMenu;
		}

        /// <summary>
        /// Playback hooks are no-ops here, and PlayerRead returns null; playback-capable subclasses
        /// override them.
        /// </summary>
        public virtual void PlayerMoveTo(long time)
        {
        }

        public virtual byte[] PlayerRead()
        {
			return(null);
        }

        public virtual void PlayerReset()
        {
        }

        public virtual void PlayerStart()
        {
        }

        public virtual void PlayerStop()
        {
        }

        public virtual void PlayerWrite(byte[] data)
        {
        }

        /// <summary>
        /// The log file is closed before the native reconfiguration and reopened after it, so a
        /// changed LogFileName or LogContentType takes effect and LogOverwrite is asked again.
        /// </summary>
        public void Reconfig()
        {
            LogEnd ();

            TerminalNativeAPI.Config (TerminalContext);

            LogStart ();
        }

        /// <summary>
        /// IsRecording and RecordPath are set before the native call; the UTF-8 copy of the path is
        /// freed as soon as RecordStart returns.
        /// </summary>
        public void RecordStart(string recordPath)
        {
            IsRecording = true;
            RecordPath = recordPath;

            IntPtr utf8Path = DaldevelProtocolsHelper.NativeUtf8FromString (recordPath);
            TerminalNativeAPI.RecordStart (TerminalContext, utf8Path);
            DaldevelProtocolsHelper.FreeNativeUtf8 (utf8Path);
        }

        /// <summary>
        /// IsRecording is cleared even when there is no native session, in which case the native
        /// call is skipped.
        /// </summary>
        public void RecordStop()
        {
            IsRecording = false;
            if (TerminalContext != IntPtr.Zero) {
                TerminalNativeAPI.RecordStop (TerminalContext);
            }
        }

        public void ResetTerminal()
        {
            TerminalNativeAPI.Reset (TerminalContext);
        }

        /// <summary>
        /// Wraps the text in a one-command sequence so it goes through the same queue as
        /// Send(CommandSequence).
        /// </summary>
        public void Send (string text, int delay = 0)
        {
            CommandSequence sequence = new CommandSequence ();
            sequence.AddCommand (text, delay);

            Send (sequence);
        }

        /// <summary>
        /// Only the first sequence in an empty queue is sent at once; later ones wait for
        /// OnSequenceComplete. For example, with A sent and B queued, A's success sends B, while
        /// A's failure clears the queue so B never runs. The native buffer from GetSequence is
        /// freed right after SendSequence returns.
        /// </summary>
        public void Send (CommandSequence sequence)
        {
            sequenceQueue.Enqueue (sequence);

            if (sequenceQueue.Count == 1) {
                IntPtr seq = sequence.GetSequence ();
                TerminalNativeAPI.SendSequence (TerminalContext, seq);
                Marshal.FreeHGlobal(seq);
            }
        }

        /// <summary>
        /// Asks the renderer for the pixel size needed for the given column and row counts under
        /// the current font.
        /// </summary>
        public Size SizeFromColumnRow(int columnCount, int rowCount)
        {
            int width;
            int height;

            TerminalNativeRenderAPI.GetSize (paintContext, columnCount, rowCount, out width, out height);

            return new Size (width, height);
        }

        /// <summary>
        /// These methods edit SyntaxColoring.Items directly; running ApplyChanges is a separate
        /// call through SyntaxColoringApplyChanges.
        /// </summary>
        public void SyntaxColoringAddItem(SyntaxColoring.Item item)
        {
			SyntaxColoring.Items.Add(item);
        } 

        public void SyntaxColoringApplyChanges()
        {
			SyntaxColoring.ApplyChanges();
        } 

        public void SyntaxColoringDeleteAll()
        {
			SyntaxColoring.Items.Clear();
        }

        public void SyntaxColoringDeleteItem(SyntaxColoring.Item item)
        {
			SyntaxColoring.Items.Remove(item);
        } 

        public void SyntaxColoringDisableAll()
        {
			SyntaxColoring.DisableAll();
        } 

        /// <summary>
        /// An item not in the list is left untouched; the same check guards
        /// SyntaxColoringEnableItem.
        /// </summary>
        public void SyntaxColoringDisableItem(SyntaxColoring.Item item)
        {
			if (SyntaxColoring.Items.Contains(item))
			{
				item.IsEnabled = false;
			}
        } 

        public void SyntaxColoringEnableAll()
        {
			SyntaxColoring.EnableAll();
        } 

        public void SyntaxColoringEnableItem(SyntaxColoring.Item item)
        {
			if (SyntaxColoring.Items.Contains(item))
			{
				item.IsEnabled = true;
			}
        } 

        /// <summary>
        /// Returns the result of Items.ToArray.
        /// </summary>
        public SyntaxColoring.Item[] SyntaxColoringGetAllItems()
        {
			return (SyntaxColoring.Items.ToArray());
        }

        /// <summary>
        /// Pushes every palette slot to the renderer under its array index, for example after
        /// TerminalColors elements were changed directly.
        /// </summary>
        protected void ApplyColors()
        {
            for (int n = 0; n < TerminalColors.Length; n++) {
                TerminalNativeRenderAPI.SetColor (paintContext, n, TerminalColors[n].ToArgb ());
            }
        }

        /// <summary>
        /// The disposed flag makes repeat calls return at once; the renderer is released once and
        /// paintContext is zeroed so later display setters pass IntPtr.Zero.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) {
                return;
            }

            if (paintContext != IntPtr.Zero) {
                TerminalNativeRenderAPI.Release (paintContext);
                paintContext = IntPtr.Zero;
            }

            disposed = true;

			base.Dispose(disposing);
		}

        /// <summary>
        /// Raised with null EventArgs, like the other plain events in this class.
        /// </summary>
        protected void FireConnected()
        {
            if (Connected == null) {
                return;
            }
            Connected.Invoke (this, null);
        }

        /// <summary>
        /// PlayStopped is raised whenever time reaches PlayerTotalTime, whether or not
        /// CurrentPlayTime has a handler; with a total of 5000, time 5000 raises both events and
        /// time 4999 only CurrentPlayTime.
        /// </summary>
        protected void FireCurrentPlayTime(long time)
        {
            if (CurrentPlayTime != null) {
				CurrentPlayTime.Invoke(this, time);
            }
            if (time >= PlayerTotalTime && PlayStopped != null) {
				PlayStopped(this, null);
            }
        }

        /// <summary>
        /// Disconnected is raised at most once while IsDisconnectedFired stays true, and only if a
        /// handler exists at that moment; NativeClosed is raised on every call after
        /// CloseNativeContext.
        /// </summary>
        protected void FireDisconnected()
        {
            if(Disconnected != null && !IsDisconnectedFired)
            {
                IsDisconnectedFired = true;
                Disconnected(this, null);
            }

            if (isNativeClosing)
            {
                if (NativeClosed != null)
                {
                    NativeClosed(this, null);
                }
            }
        }

		/// <summary>
		/// Each FireNeed* helper returns null when no handler is subscribed; with several handlers
		/// the return value of the last one invoked is used.
		/// </summary>
		protected SecretString FireNeedJumpHostKeyPassword()
		{
			return (NeedJumpHostKeyPassword?.Invoke(this));
		}

		protected SecretString FireNeedJumpHostPassword()
		{
			return (NeedJumpHostPassword?.Invoke(this));
		}

		protected string FireNeedJumpHostUser()
		{
			return (NeedJumpHostUser?.Invoke(this));
		}

		protected SecretString FireNeedKeyPassword()
		{
			return (NeedKeyPassword?.Invoke(this));
		}

		protected SecretString FireNeedPassword()
		{
			return (NeedPassword?.Invoke(this));
		}

		protected SecretString FireNeedProxyPassword()
		{
			return (NeedProxyPassword?.Invoke(this));
		}

		protected string FireNeedUser()
		{
			return (NeedUser?.Invoke(this));
		}

        protected void FireNewRecordData()
        {
            if (NewRecordData == null) {
                return;
            }
            NewRecordData (this, null);
        }

        protected void FirePlaySizeChange(int width, int height)
        {
            if (PlaySizeChanged == null) {
                return;
            }
            PlaySizeChanged (this, width, height);
        }

        protected void FireRecordEndTime(long time)
        {
            if (RecordEndTime == null) {
                return;
            }
            RecordEndTime (this, time);
        }

        /// <summary>
        /// Returns 0 when nobody handles the prompt; otherwise the handler fills the SshInteractive
        /// object, its responses are pushed, and 1 is returned.
        /// </summary>
        protected int FireSshInteractive(SshInteractive interactive)
        {
            if (SshInteractive == null) {
                return (0);
            }

            SshInteractive (this, interactive);
            interactive.PushResponses ();

            return (1);
        }

        /// <summary>
        /// With no handler the host is reported as NOT_KNOWN without reading the pointers;
        /// otherwise the host and key blob are converted from native UTF-8 before the handler is
        /// asked.
        /// </summary>
        protected SshIsServerKnownResponse FireSshIsServerKnown(IntPtr utf8KeyBlob, IntPtr utf8Host, ushort port)
        {
            if (SshIsServerKnown == null)
            {
                return (SshIsServerKnownResponse.NOT_KNOWN);
            }
            String strHost = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Host);
            String strKeyBlob = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8KeyBlob);
            return SshIsServerKnown(this, strHost, port, strKeyBlob);
        }

        /// <summary>
        /// With no handler, or a handler that returns null, the answer is ABORT.
        /// </summary>
        protected SshServerAuthenticationResponse FireSshServerAuthentication(SshServerAuthenticationCode code, String fingerPrint)
        {
			return SshServerAuthentication?.Invoke (this, code, fingerPrint) ?? SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
        }

        /// <summary>
        /// Returning true makes Windows Forms pass every key, including Tab and the arrow keys, to
        /// the control as input instead of using it for focus navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            /* No keys reserved! */
            return (true);
        }

        /// <summary>
        /// Only EncoderFallbackException from Close is caught here; the field is cleared afterwards
        /// so LogEvent stops writing.
        /// </summary>
        protected void LogEnd()
		{
			if (logFile == null)
			{
				return;
			}

			try
			{
				logFile.Close();
			}
			catch (System.Text.EncoderFallbackException)
			{
			}
			
			logFile = null;
		}

        /// <summary>
        /// Only LOG_TYPE_PRINT text reaches the file. On any write error the writer is dropped
        /// without being closed and one message goes out through Log, so later print output is not
        /// written.
        /// </summary>
        protected void LogEvent(LogType logType, string text)
		{
			if (logFile == null || logType != LogType.LOG_TYPE_PRINT)
			{
				return;
			}

			try
			{
				logFile.Write(text);
			}
			catch
			{
				logFile = null;

				if (Log != null)
				{
					Log(this, LogType.LOG_TYPE_MESSAGE, "Error writing to log file\r\n");
				}
			}
		}

		/// <summary>
		/// Opens a log only when LogFileName is non-empty and LogContentType is Ascii. LogOverwrite
		/// decides append or overwrite and defaults to Overwrite with no handler; a timestamped
		/// header line is written first. Any failure leaves logFile null and reports a message
		/// through Log.
		/// </summary>
		protected void LogStart()
		{
			if (LogFileName == null || LogFileName.Length == 0 || LogContentType != LogContentType.Ascii)
			{
				return;
			}

			logOverwrite = (LogOverwrite == null) ? LogOverwriteResponse.Overwrite : LogOverwrite(this);
			
			try
			{
				logFile = new System.IO.StreamWriter(LogFileName, (logOverwrite == LogOverwriteResponse.Append) ? true : false);
				logFile.Write("----------------------- Terminal Log (Print Output) " + DateTime.Now.ToString() + " -----------------------\r\n");
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				logFile = null;
				
				if (Log != null)
				{
					Log(this, LogType.LOG_TYPE_MESSAGE, "Invalid path for log file\r\n");
				}	
			}
			catch (System.Security.SecurityException)
			{
				logFile = null;

				if (Log != null)
				{
					Log(this, LogType.LOG_TYPE_MESSAGE, "Permission denied for log file\r\n");
				}
			}
			catch
			{
				logFile = null;

				if (Log != null)
				{
					Log(this, LogType.LOG_TYPE_MESSAGE, "Error opening log file\r\n");
				}
			}
		}

        /// <summary>
        /// Raised when the session signals a bell; nothing happens without a handler.
        /// </summary>
        protected void OnBell()
        {
            if (Beep != null) {
                Beep(this, null);
            }
        }

        /// <summary>
        /// Tells the renderer about focus with 1 here and 0 in OnLostFocus.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus (e);

            TerminalNativeRenderAPI.SetFocus (paintContext, 1);
        }

        /// <summary>
        /// Every message is offered to the log file first; print output goes only there, and all
        /// other types are forwarded to the Log event.
        /// </summary>
        protected void OnLog(ushort logType, String text)
        {
            LogEvent ((LogType)logType, text);

			if ((LogType)logType == LogType.LOG_TYPE_PRINT)
            {
				return;
			}
			
            if (Log != null)
            {
                Log (this, (LogType)logType, text);
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus (e);

            TerminalNativeRenderAPI.SetFocus (paintContext, 0);
        }

        /// <summary>
        /// Redraws are skipped when there is no session yet or while a delayed resize is pending;
        /// CompleteSizeChange redraws once the pending resize ends.
        /// </summary>
        protected void OnNewData()
        {
            if (TerminalContext == IntPtr.Zero) {
                return;
            }

            if (isResizing) {
                return;
            }

            TerminalNativeRenderAPI.Invalidate (paintContext, TerminalContext);
        }

        /// <summary>
        /// The renderer draws straight onto the Graphics HDC over the whole client area, which is
        /// released again right after.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            IntPtr hdc = e.Graphics.GetHdc ();
            TerminalNativeRenderAPI.Paint (paintContext, TerminalContext, hdc, ClientRectangle.Width, ClientRectangle.Height);
            e.Graphics.ReleaseHdc (hdc);
        }

        /// <summary>
        /// Frees a string buffer handed back by native code with FreeHGlobal.
        /// </summary>
        protected void OnReleaseString(IntPtr str)
        {
            Marshal.FreeHGlobal(str);
        }

        /// <summary>
        /// Success removes only the finished head; any other code clears the whole queue. When the
        /// queue is then empty SequenceComplete is raised, and otherwise the next head is sent and
        /// its buffer freed.
        /// </summary>
        protected void OnSequenceComplete(long result)
        {
            SequenceResult = (CompletionCode) result;

            if (SequenceResult == CompletionCode.SUCCESS) {
                sequenceQueue.Dequeue();
            }
            else {
                sequenceQueue.Clear();
            }

            if (sequenceQueue.Count == 0) {
                if (SequenceComplete != null) {
                    SequenceComplete(this, null);
                }

                return;
            }

            IntPtr seq = ((CommandSequence)sequenceQueue.Peek()).GetSequence();
            TerminalNativeAPI.SendSequence (TerminalContext, seq);
            Marshal.FreeHGlobal(seq);
        }

        /// <summary>
        /// A non-zero result from the renderer's Size is treated as a change. On the alternate
        /// screen the redraw is deferred 150 ms and further size changes are ignored until
        /// CompleteSizeChange runs; on the normal screen the control redraws at once.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (isResizing) {
                return;
            }

            if (TerminalNativeRenderAPI.Size (paintContext, TerminalContext, ClientSize.Width, ClientSize.Height) != 0) {
                if (IsAltScreen) {
                    isResizing = true;
                    Task.Delay(150).ContinueWith(task => { CompleteSizeChange(); });
                }
                else {
                    TerminalNativeRenderAPI.Invalidate (paintContext, TerminalContext);
                }
            }
        }

        /// <summary>
        /// Keeps the first exception only, so the earliest failure survives later ones.
        /// </summary>
        protected void RecordCallbackException(Exception e)
        {
            if (callbackException == null) {
                callbackException = e;
            }
        }

        /// <summary>
        /// Forwards already-encoded input text with its numpad flag, modifiers and key code to the
        /// native session and returns its byte result.
        /// </summary>
        protected byte Send (IntPtr text, int textSize, byte isNumPad, byte modifiers, int keyCode, bool sendEvent = true)
        {
            return TerminalNativeAPI.Send (TerminalContext, text, textSize, isNumPad, modifiers, keyCode);
        }

        /// <summary>
        /// Handled messages return without reaching base.WndProc, so Windows Forms sees no default
        /// processing for them.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
			switch (m.Msg)
			{
				case WM_VSCROLL:
                TerminalNativeRenderAPI.Scroll (paintContext, TerminalContext, m.WParam);
				return;
	
				case WM_HSCROLL:
                TerminalNativeRenderAPI.ScrollHorizontal (paintContext, TerminalContext, m.WParam);
				return;
	
				case WM_MOUSEWHEEL:
                TerminalNativeRenderAPI.Wheel (paintContext, TerminalContext, m.WParam, DisableControlWheel ? (byte) 1 : (byte) 0);
				return;
	
				case WM_MOUSEMOVE:
                TerminalNativeRenderAPI.MouseMove (paintContext, TerminalContext, m.WParam, m.LParam);
				return;
	
				// Focus is taken before the renderer sees the click so that following keystrokes
				// come to this control.
				case WM_LBUTTONDOWN:
				Focus();
                TerminalNativeRenderAPI.ButtonLeft (paintContext, TerminalContext, m.WParam, m.LParam, 1);
				return;

				case WM_LBUTTONDBLCLK:
                TerminalNativeRenderAPI.ButtonLeftDouble (paintContext, TerminalContext, m.WParam, m.LParam);
				return;
	
				case WM_LBUTTONUP:
                TerminalNativeRenderAPI.ButtonLeft (paintContext, TerminalContext, m.WParam, m.LParam, 0);
				return;
	
				case WM_MBUTTONDOWN:
                TerminalNativeRenderAPI.ButtonMiddle (paintContext, TerminalContext, m.WParam, m.LParam, 1);
				return;
	
				case WM_MBUTTONUP:
                TerminalNativeRenderAPI.ButtonMiddle (paintContext, TerminalContext, m.WParam, m.LParam, 0);
				return;
	
				// Right-button messages reach base.WndProc only when the renderer returns 0, which
				// leaves Windows default processing to run, including the path that raises
				// WM_CONTEXTMENU for the context menu.
				case WM_RBUTTONDOWN:
                if (TerminalNativeRenderAPI.ButtonRight (paintContext, TerminalContext, m.WParam, m.LParam, 1) != 0) {
					return;
                }
				break;

				case WM_RBUTTONUP:
                if (TerminalNativeRenderAPI.ButtonRight (paintContext, TerminalContext, m.WParam, m.LParam, 0) != 0) {
					return;
                }
				break;

				case WM_TIMER:
                TerminalNativeRenderAPI.MouseTimer (paintContext, TerminalContext, m.WParam);
				return;
	
				case WM_KEYDOWN:
				case WM_SYSKEYDOWN:
                TerminalNativeRenderAPI.KeyDown (paintContext, TerminalContext, m.WParam, m.LParam);
				return;
				
				case WM_KEYUP:
				case WM_SYSKEYUP:
                TerminalNativeRenderAPI.KeyUp (paintContext, TerminalContext, m.WParam, m.LParam);
				return;
	
				case WM_CHAR:
				case WM_SYSCHAR:
                TerminalNativeRenderAPI.Char (paintContext, TerminalContext, m.WParam, m.LParam);
				return;
	
				case WM_DEADCHAR:
				case WM_SYSDEADCHAR:
                TerminalNativeRenderAPI.DeadChar (paintContext, TerminalContext, m.WParam, m.LParam);
				return;
	
				// Background erasing is swallowed; with ControlStyles.Opaque set, OnPaint covers
				// the whole client area itself.
				case WM_ERASEBKGND:
				return;
			}
			
			base.WndProc(ref m);
		}

		private void ClearScrollback(object o, EventArgs a)
		{
            ClearScrollBack ();
		}

        /// <summary>
        /// Runs from a Task continuation, so the work is marshalled to the UI thread with
        /// BeginInvoke. It clears isResizing, redraws, and asks Size again with the current client
        /// size; a non-zero result sets the flag and waits another 150 ms, so the loop repeats
        /// until the size stops changing.
        /// </summary>
        private void CompleteSizeChange ()
        {
            BeginInvoke (new MethodInvoker (() => {
                isResizing = false;
                TerminalNativeRenderAPI.Invalidate (paintContext, TerminalContext);

                if (TerminalNativeRenderAPI.Size (paintContext, TerminalContext, ClientSize.Width, ClientSize.Height) != 0) {
                    isResizing = true;
                    Task.Delay(150).ContinueWith(task => { CompleteSizeChange(); });
                }
            }));
        }

        private void Copy(object o, EventArgs a)
        {
            TerminalNativeRenderAPI.Copy (paintContext, TerminalContext);
        }

        private void CopyAll(object o, EventArgs a)
        {
            TerminalNativeRenderAPI.CopyAll (paintContext, TerminalContext);
        }

        /// <summary>
        /// Order matters: the queue and palette must exist and the renderer must be created before
        /// the property setters below, which call into paintContext.
        /// </summary>
        private void Initialize()
        {
            sequenceQueue = new Queue();

			TerminalColors = new Color[] { 
				Color.FromArgb(187, 187, 187), /* Grey */
				Color.FromArgb(255, 255, 255), /* Bright Grey */
				Color.FromArgb(0, 0, 0),       /* Black */
				Color.FromArgb(85, 85, 85),    /* Dark Grey */
				Color.FromArgb(0, 0, 0),
				Color.FromArgb(0, 255, 0),
				Color.FromArgb(0, 0, 0),
				Color.FromArgb(85, 85, 85),
				Color.FromArgb(187, 0, 0),     /* Red */
				Color.FromArgb(255, 85, 85),   /* Bright Red */
				Color.FromArgb(0, 187, 0),     /* Green */
				Color.FromArgb(85, 255, 85),   /* Bright Green */
				Color.FromArgb(187, 187, 0),   /* Brown */
				Color.FromArgb(255, 255, 85),  /* Yellow */
				Color.FromArgb(0, 0, 187),     /* Blue */
				Color.FromArgb(85, 85, 255),   /* Bright Blue */
				Color.FromArgb(187, 0, 187),   /* Purple */
				Color.FromArgb(255, 85, 255),  /* Bright Purple */
				Color.FromArgb(0, 187, 187),   /* Cyan */
				Color.FromArgb(85, 255, 255),  /* Bright Cyan */
				Color.FromArgb(187, 187, 187),
				Color.FromArgb(255, 255, 255)
			};

            // Reading Handle creates the window handle here; the renderer gets 1 only when the
            // runtime type is exactly PlayerTerminal, and 0 for any other subclass.
            paintContext = TerminalNativeRenderAPI.Create (Handle, (byte) ((GetType () == typeof(PlayerTerminal)) ? 1 : 0));

            // Opaque tells Windows Forms not to paint the background before OnPaint.
            SetStyle(ControlStyles.Opaque, true);

            Mutex = new Object();

			SyntaxColoring = new SyntaxColoring();
			TerminalType = "xterm";
			AutoWrapMode = true;
			LocalEcho = TriState.Auto;
			ScrollbackLines = 2000;
            ResetScrollOnDisplay = true;

			TerminalFontName = "Courier New";
			TerminalFontHeight = 12;

			// Default English menu; LocalizeContextMenu can later replace it with translated
			// labels.
			ContextMenu contextMenu = new ContextMenu();

			contextMenu.MenuItems.Add("Copy", new EventHandler(Copy));
			contextMenu.MenuItems.Add("Copy All", new EventHandler(CopyAll));
			contextMenu.MenuItems.Add("Paste", new EventHandler(Paste));

			contextMenu.MenuItems.Add("-");
			
			contextMenu.MenuItems.Add("Reset", new EventHandler(Reset));
			contextMenu.MenuItems.Add("Clear Scrollback", new EventHandler(ClearScrollback));
			
			this.ContextMenu = contextMenu;

            this.DoubleBuffered = true;
        }

        private void Paste(object o, EventArgs a)
        {
            TerminalNativeRenderAPI.Paste (paintContext, TerminalContext);
        }

        private void Reset(object o, EventArgs a)
        {
            ResetTerminal ();
        }

        /// <summary>
        /// Explicit interface member that exposes Control.IsDisposed through IVT100Terminal.
        /// </summary>
        bool IVT100Terminal.IsDisposed
        {
            get { return IsDisposed; }
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which still releases the native renderer if it has
        /// not been released.
        /// </summary>
        ~VT100Terminal()
        {
            Dispose(false);
        }
    }
}
