/*
 * Runs a TFTP client as a launcher session. InitializeCore copies host, port and logging flags
 * onto the client. ConnectCore and DisconnectCore start and stop the client on the main thread,
 * then block the calling thread until it raises the matching event. Cancelling closes the session.
 */
using System.Threading;

using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Sessions
{
    [SessionType(SessionType.Tftp, "Tftp")]
    public class TftpSession : InternalSession
    {
        public readonly TftpSettings Settings;
        public readonly TftpClient tftpClient;

        public TftpSession(TftpSettings settings)
               : base(settings)
        {
            Settings = settings;
            tftpClient = new TftpClient();
        }

        public override SessionSettings SessionSettings => Settings;

        protected override void CancelCore()
        {
            Close();
            base.CancelCore();
        }

        protected override Result ConnectCore()
        {
            // Set only by Connected; a Disconnected also releases the wait but leaves it false.
            bool isConnected = false;

            ManualResetEvent mre = new ManualResetEvent(false);

            void onConnected(object sender, System.EventArgs e)
            {
                isConnected = true;
                mre.Set();
            }

            void onDisconnected(object sender, System.EventArgs e) => mre.Set();

            tftpClient.Connected += onConnected;
            tftpClient.Disconnected += onDisconnected;

            // A connect refused at once raises no event, so there is nothing to wait for.
            CompletionCode code = CompletionCode.SUCCESS;
            // Connect runs on the main thread, and the code it returns decides whether to wait
            // below.
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => code = tftpClient.Connect());

            if (code == CompletionCode.SUCCESS)
            {
                mre.WaitOne();
            }

            tftpClient.Connected -= onConnected;
            tftpClient.Disconnected -= onDisconnected;

            if (!isConnected)
            {
                // If Connect itself returned SUCCESS, the failure came later through Disconnected,
                // so the client's DisconnectionReason explains it; otherwise the code Connect
                // returned does. For example, Connect returns a failure code, no wait happens,
                // isConnected stays false and that code becomes the message.
                return Result.FromError(MsgResources.ConnectionFailed, (code == CompletionCode.SUCCESS ? tftpClient.DisconnectionReason : code).CompletionCodeToErrorMessage(DisplayName));
            }

            // The base ConnectCore is not called on success.
            return Result.Success;
        }
        
        protected override Result DisconnectCore()
        {
            // A client that never connected, or was already dropped, raises no Disconnected.
            if (tftpClient.State == ConnectionState.Disconnected)
            {
                return base.DisconnectCore();
            }

            ManualResetEvent mre = new ManualResetEvent(false);

            void onDisconnected(object sender, System.EventArgs e) => mre.Set();

            // Subscribed before Disconnect so the event cannot be raised before the handler is in
            // place.
            tftpClient.Disconnected += onDisconnected;

            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => tftpClient.Disconnect());

            mre.WaitOne();

            tftpClient.Disconnected -= onDisconnected;

            return base.DisconnectCore();
        }

        protected override Result InitializeCore()
        {
            tftpClient.Host = Settings.Hostname;
            tftpClient.Port = Settings.Port;
            // Verbose maps to level 1, otherwise 0.
            tftpClient.VerboseLevel = (short)(Settings.Verbose ? 1 : 0);
            tftpClient.IsCommandReplyLogEnabled = Settings.ShowLogs;

            return base.InitializeCore();
        }
    }
}
