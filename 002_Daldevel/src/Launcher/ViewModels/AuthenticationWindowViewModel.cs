/*
 * Holds the state of a sign-in dialog for a web source and reports the user's choice through the
 * OnAction event: true to go on, false to cancel. The view binds to the credential, two-factor,
 * login-method and Duo properties. A subscriber reads those properties once the event fires.
 * Passwords and master keys are kept in SecureString fields, and the plain-string properties
 * convert to and from them on each access. Setting a list of choices also picks a current item
 * from that list.
 */
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Components;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.TwoFactor.Duo;
using Daldevel.Launcher.Wpf;
using System;
using System.Linq;
using System.Security;
using System.Windows.Input;
using System.Windows.Media;
using DevDelegateCommand = DevExpress.Mvvm.DelegateCommand;

namespace Daldevel.Launcher.ViewModels
{
    public class AuthenticationWindowViewModel : ObservableObject
    {
        public AuthenticationWindowViewModel(WebSource webSource)
        {
            // The name and logo are read once here and never change. The logo is null when the
            // source has no WebSourceLogoComponent.
            WebSourceDisplayName = webSource.DisplayName;
            WebSourceLogoImageSource = webSource.GetComponent<WebSourceLogoComponent>()?.ImageSource;
        }

        private bool controlsEnabled;
        private string url;
        private string errorMessage;
        private string username;
        private SecureString securePassword;
        private SecureString secureMasterKey;
        private string twoFactorCode;
        private LoginMethod loginMethod;
        private LoginMethod[] loginMethods;
        private DuoTwoFactorDevice duoDevice;
        private DuoTwoFactorDevice[] duoDevices;
        private DuoTwoFactorCapability duoCapability;
        private bool nextButtonEnabled;

        /// <summary>
        /// Raised with false by Cancel and true by Next. The Duo commands also raise it with true,
        /// after recording which capability was chosen.
        /// </summary>
        public event Action<bool> OnAction;

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand, so the commands keep no
        /// state between reads.
        /// </summary>
        public ICommand CancelCommand => new DevDelegateCommand(Cancel);
        public ICommand NextCommand => new DevDelegateCommand(Next);
        public ICommand DuoPushCommand => new DevDelegateCommand(DuoPush);
        public ICommand DuoPhoneCommand => new DevDelegateCommand(DuoPhone);
        public ICommand DuoSmsCommand => new DevDelegateCommand(DuoSms);
        public ImageSource WebSourceLogoImageSource { get; }
        public string WebSourceDisplayName { get; }

        public bool ControlsEnabled
        {
            get { return controlsEnabled; }
            // Turning the controls on or off also sets NextButtonEnabled to the same value.
            // NextButtonEnabled can still be changed on its own afterwards.
            set
            {
                SetValue(ref controlsEnabled, value);
                NextButtonEnabled = value;
            }
        }

        public bool NextButtonEnabled
        {
            get { return nextButtonEnabled; }
            set { SetValue(ref nextButtonEnabled, value); }
        }

        public string Url
        {
            get { return url; }
            set { SetValue(ref url, value); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { SetValue(ref errorMessage, value); }
        }

        public string Username
        {
            get { return username; }
            set { SetValue(ref username, value); }
        }

        public string Password
        {
            get { return SecureStringHelper.ToString(securePassword); }
            // Each set converts the text into a new SecureString stored in the same field that
            // SecurePassword exposes. The explicit notification then reports the change under the
            // Password name too, so bindings to either property see the new value.
            set
            {
                SetValue(ref securePassword, SecureStringHelper.FromString(value));
                InvokePropertyChanged(nameof(Password));
            }
        }

        public string MasterKey
        {
            get { return SecureStringHelper.ToString(secureMasterKey); }
            // Works like Password: the text is converted into the field behind SecureMasterKey,
            // and the change is reported under MasterKey.
            set
            {
                SetValue(ref secureMasterKey, SecureStringHelper.FromString(value));
                InvokePropertyChanged(nameof(MasterKey));
            }
        }

        public SecureString SecureMasterKey
        {
            get { return secureMasterKey; }
            set { SetValue(ref secureMasterKey, value); }
        }

        public SecureString SecurePassword
        {
            get { return securePassword; }
            set { SetValue(ref securePassword, value); }
        }

        public string TwoFactorCode
        {
            get { return twoFactorCode; }
            set { SetValue(ref twoFactorCode, value); }
        }

        public LoginMethod LoginMethod
        {
            get { return loginMethod; }
            set { SetValue(ref loginMethod, value); }
        }

        public LoginMethod[] LoginMethods
        {
            get { return loginMethods; }
            // Keeps the selection valid after the list changes. For example, if the current method
            // is C and the new list is [A, B], the selection becomes A. If the list is empty, it
            // becomes the default LoginMethod value.
            set
            {
                SetValue(ref loginMethods, value);

                if (!LoginMethods.Contains(LoginMethod))
                {
                    LoginMethod = loginMethods.FirstOrDefault();
                }
            }
        }

        public DuoTwoFactorDevice DuoDevice
        {
            get { return duoDevice; }
            set { SetValue(ref duoDevice, value); }
        }

        public DuoTwoFactorCapability DuoCapability
        {
            get { return duoCapability; }
            set { SetValue(ref duoCapability, value); }
        }

        public DuoTwoFactorDevice[] DuoDevices
        {
            get { return duoDevices; }
            // Replacing the device list always selects its first device and discards the earlier
            // choice. An empty list leaves DuoDevice at its default value.
            set
            {
                SetValue(ref duoDevices, value);

                DuoDevice = value.FirstOrDefault();
            }
        }

        private void Cancel()
        {
            OnAction?.Invoke(false);
        }

        private void Next()
        {
            OnAction?.Invoke(true);
        }

        /// <summary>
        /// The capability must be set before Next raises OnAction, so the subscriber sees the
        /// chosen Duo method while handling the event.
        /// </summary>
        private void DuoPush()
        {
            DuoCapability = DuoTwoFactorCapability.Push;
            Next();
        }

        private void DuoPhone()
        {
            DuoCapability = DuoTwoFactorCapability.Phone;
            Next();
        }

        private void DuoSms()
        {
            DuoCapability = DuoTwoFactorCapability.Sms;
            Next();
        }
    }
}
