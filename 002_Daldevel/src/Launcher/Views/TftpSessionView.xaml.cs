/*
 * Drives a TFTP client from a session view. SetTftpControl binds the view to a session, fills the
 * local folder and subscribes to the client's Log and Completed events. It must run before either
 * button is used, because session is null until then. Get and Put start transfers and log that
 * they began; their outcomes arrive later through Completed. Every line of text goes through
 * AppendLog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Daldevel.Launcher.Sessions;
using Daldevel.Protocols;
using Microsoft.Win32;

namespace Daldevel.Launcher.Views
{
    /// <summary>
    /// A TFTP session: gets a remote file into a local folder, puts a local file, and shows the
    /// client's log and the outcome of each transfer.
    /// </summary>
    public partial class TftpSessionView : UserControl
    {
        private TftpSession session;

        public TftpSessionView()
        {
            InitializeComponent();
        }

        public void SetTftpControl(TftpSession tftpSession)
        {
            session = tftpSession;
            // Only the text box gets the Documents fallback when LocalPath is null or empty; the
            // session's settings keep their own value.
            txtLocalFolder.Text = string.IsNullOrEmpty(session.Settings.LocalPath)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                : session.Settings.LocalPath;

            // The sender and log type are dropped, so only the message text reaches the view.
            session.tftpClient.Log += (sender, type, message) => AppendLog(message);
            session.tftpClient.Completed += TftpClientOnCompleted;
        }

        private void Get_OnClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtRemoteFile.Text))
            {
                Started(session.tftpClient.Download(txtRemoteFile.Text, txtLocalFolder.Text), txtRemoteFile.Text);
            }
        }

        private void Put_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                // Uploads always go to the client's home directory; the dialog only picks the
                // local file.
                Started(session.tftpClient.Upload(dialog.FileName, session.tftpClient.HomeDir), dialog.FileName);
            }
        }

        private void Started(IntPtr transferId, string path)
        {
            // A zero id from Download or Upload is logged as FAIL_NOT_CONNECTED. Any other id only
            // logs the path, and the result follows through Completed.
            AppendLog(transferId == IntPtr.Zero ? $"{path}: {CompletionCode.FAIL_NOT_CONNECTED}{Environment.NewLine}" : $"{path}...{Environment.NewLine}");
        }

        /// <summary>
        /// Takes every result waiting, so the client signals the next one again.
        /// </summary>
        private void TftpClientOnCompleted(object sender, EventArgs e)
        {
            foreach (TftpResult result in session.tftpClient.CompletedTransfers)
            {
                // Null Details become an empty array, so such a result logs just its summary line.
                foreach (BaseTransferItem item in result.Details ?? new BaseTransferItem[0])
                {
                    AppendLog($"{result.DaldevelProtocolsCommandType} {item.Name}: {item.Result}{Environment.NewLine}");
                }

                AppendLog($"{result.DaldevelProtocolsCommandType}: {result.Result}{Environment.NewLine}");
            }
        }

        private void AppendLog(string text)
        {
            // BeginInvoke queues the text instead of waiting, so a caller on any thread returns at
            // once. The dispatcher then appends the queued texts in call order.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtLogs.AppendText(text);
                txtLogs.ScrollToEnd();
            }));
        }
    }
}
