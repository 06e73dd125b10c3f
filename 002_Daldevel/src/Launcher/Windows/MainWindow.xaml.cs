/*
 * Hosts the launcher's internal sessions and owns application shutdown. Each session the
 * SessionManager reports as opening is added to the sessions view. The first close request hides
 * the window, closes every internal session and queues a second Close, which then goes through and
 * shuts the application down.
 */
using System;
using System.Windows;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Views;

namespace Daldevel.Launcher.Windows
{
    public partial class MainWindow : BaseWindow
    {
        private bool applicationCanBeClosed;

        public MainWindow()
        {
            LauncherApp.Current.Get<SessionManager>().OnSessionOpening += OnSessionOpening;

            InitializeComponent();
        }

        /// <summary>
        /// Builds a Windows Forms control on the main thread, inside a WindowsFormsHost that is
        /// added as a visual child of this window.
        /// </summary>
        public T CreateHosted<T>() where T : System.Windows.Forms.Control, new()
        {
            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                var host = new System.Windows.Forms.Integration.WindowsFormsHost();
                AddVisualChild(host);

                var wfcontrol = new T();
                host.Child = wfcontrol;

                return wfcontrol;
            });
        }

        private void OnSessionOpening(Session session)
        {
            if (session is InternalSession iss)
            {
                // Blocks the raising thread until the view has added the session; only
                // InternalSession instances are shown.
                sessionsView.AddSessionAsync(iss).Wait();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (applicationCanBeClosed)
            {
                base.OnClosing(e);
                return;
            }

            // The first close hides the window at once and is cancelled, so the sessions can be
            // closed before the window really goes.
            Hide();
            e.Cancel = true;
            base.OnClosing(e);

            foreach (InternalSession session in LauncherApp.Current.Get<SessionManager>().Sessions)
            {
                session.Close();
            }

            applicationCanBeClosed = true;
            // Queued: a window cannot be closed again while it is closing.
            Dispatcher.BeginInvoke(new Action(Close));
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Closing the main window ends the whole application, not only this window.
            Application.Current.Shutdown();
        }
    }
}
