/*
 * Shows the device login code and polls the authentication handler's static state once per second
 * until login completes or the device timeout is hit, then closes itself. OnClosing maps that
 * state onto DialogResult: true for completion, null for timeout, and unchanged for Cancel or a
 * plain window close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Daldevel.Launcher.Sources.Authentication;

namespace Daldevel.Launcher.Windows {
	public partial class AuthenticationLoadingWindow : IDisposable {
		readonly DispatcherTimer timer;

		public AuthenticationLoadingWindow() {
			this.InitializeComponent();
			this.userCode.Text = DaldevelLoginAuthenticationHandler.UserCode;
			this.timer = new DispatcherTimer();
			this.timer.Tick += this.Timer_Tick;
			this.timer.Interval = new TimeSpan(0, 0, 1);
			this.timer.Start();
		}

		/// <summary>
		/// Stops polling before closing, so no later tick calls Close again.
		/// </summary>
		public void Dispose() {
			this.timer.Stop();
			this.Close();
		}

		/// <summary>
		/// DispatcherTimer ticks on the UI thread, so Close can be called here directly.
		/// </summary>
		void Timer_Tick(Object sender, EventArgs e) {
			if(DaldevelLoginAuthenticationHandler.AuthenticationComplete || DaldevelLoginAuthenticationHandler.DeviceTimeoutHit)
				this.Close();
		}

		void butCancel_Click(Object sender, RoutedEventArgs e) {
			this.Close();
		}

		protected override void OnClosing(CancelEventArgs e) {
			this.timer.Stop();
			//This here to prevent hitting "x" to close and show a not authenticate
			if(DaldevelLoginAuthenticationHandler.AuthenticationComplete)
				this.DialogResult = true;
			else if(DaldevelLoginAuthenticationHandler.DeviceTimeoutHit)
				this.DialogResult = null;
			base.OnClosing(e);
		}
	}
}
