/*
 * Drives a dialog that asks whether to trust a server whose identity could not be confirmed:
 * either an SSH host key that changed, or another identity that failed verification. SetViewModel
 * fills the title, message and button texts for one of these two cases. Each button writes an
 * SshServerAuthenticationResponse value as an int into the window's Result and then closes
 * BaseWindow. The caller therefore reads that value after the dialog ends.
 */
using Daldevel.Launcher.Windows;
using Daldevel.Protocols;
using Daldevel.Launcher.Wpf;
using System.Windows;
using DevDelegateCommand = DevExpress.Mvvm.DelegateCommand;

namespace Daldevel.Launcher.ViewModels
{
    public class CertificateResponseViewModel : ObservableObject, IBaseWindowViewModel
    {
        private string message;
        private string resumeAndRememberText;
        private string resumeText;
        private string title;
        public Window BaseWindow { get; set; }

        public DevDelegateCommand CancelCommand => new DevDelegateCommand(Cancel);
        public string Message
        {
            get { return message; }
            set { SetValue(ref message, value); }
        }
        public string ResumeAndRememberText
        {
            get { return resumeAndRememberText; }
            set { SetValue(ref resumeAndRememberText, value); }
        }
        public DevDelegateCommand ResumeCommand => new DevDelegateCommand(() => Request((int)SshServerAuthenticationResponse.AuthorizeOneTime));
        public DevDelegateCommand ResumeRememberCommand => new DevDelegateCommand(() => Request((int)SshServerAuthenticationResponse.AuthorizeAndRemember));
        public string ResumeText
        {
            get { return resumeText; }
            set { SetValue(ref resumeText, value); }
        }
        public string Title
        {
            get { return title; }
            set { SetValue(ref title, value); }
        }

        /// <summary>
        /// For SSH, the key is shown as the fingerprint on its own line under two explanatory
        /// lines. In the other case, the key is placed into the formatted "could not be verified"
        /// message.
        /// </summary>
        public void SetViewModel(string key, bool isSSH)
        {
            if(isSSH)
            {
                Title = UIResources.lblRemoteHostIdentificationHasChanged;
                Message = UIResources.lblItIsPossibleThatTheHostKeyHasBeenChanged + "\n" +
                          UIResources.lblTheFingerprintSentByTheRemoteHostIs + "\n" + key;

                ResumeText = UIResources.lblResume;
                ResumeAndRememberText = UIResources.butResumeAndRememberServer;
            }
            else
            {
                Title = MsgResources.CannotVerifyServerIdentity;
                Message = string.Format(MsgResources.TheIdentityOfXCouldNotBeVerified, key);

                ResumeText = UIResources.lblTrustOnce;
                ResumeAndRememberText = UIResources.lblAlwaysTrust;
            }
        }

        /// <summary>
        /// Result is written before Close so that it is in place when the window finishes.
        /// BaseWindow must be set before any command runs, because Close is called on it.
        /// </summary>
        private void Cancel()
        {
            if (BaseWindow is CertificateResponseWindow window) window.Result = (int)SshServerAuthenticationResponse.CancelConnection;
            BaseWindow.Close();
        }

        /// <summary>
        /// Result is written only when BaseWindow is a CertificateResponseWindow; any other window
        /// is closed without a result.
        /// </summary>
        private void Request(int result)
        {
            if (BaseWindow is CertificateResponseWindow window) window.Result = result;
            BaseWindow.Close();
        }
    }
}
