/*
 * Runs a session lifecycle in which Open, Close, Reconnect and Cancel move the State property
 * through named stages, and OnStateChanged is raised on each real change. Session holds the
 * identity and the state, and leaves OpenCore, CloseCore and CancelCore to subclasses.
 * InternalSession fills OpenCore with Initialize, Connect and Start, and CloseCore with Stop,
 * Disconnect and Uninitialize. It wraps each step so that State shows the step in progress and
 * then its success or failure state. Each hook returns success by default, so subclasses override
 * only the steps they need.
 */
using System;
using System.ComponentModel;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;

namespace Daldevel.Launcher.Sessions
{
    public class DisconnectedEventArgs : EventArgs
    {
        public bool CloseSession { get; set; } = true;
    }

    public abstract class ExternalSession : Session
    {
        protected ExternalSession(SessionSettings settings) : base(settings) { }
    }

    public abstract class InternalSession : Session
    {
        /// <summary>
        /// Elapsed time since construction, taken from the tick difference against startTime. For 1
        /// day, 2 hours, 3 minutes and 4 seconds it reads "1 days 2 hours 3 minutes 4 seconds"; the
        /// %h, %m and %s parts stay within one day, hour or minute.
        /// </summary>
        public string ActiveTime
        {
            get
            {
                var elapsedSpan = new TimeSpan(DateTime.Now.Ticks - startTime.Ticks);
                return String.Format(@"{0:%d} days {0:%h} hours {0:%m} minutes {0:%s} seconds", elapsedSpan);
            }
        }
        /// <summary>
        /// Construction time, kept as a TimeSpan of DateTime.Now ticks so that ActiveTime can
        /// subtract tick counts directly.
        /// </summary>
        private TimeSpan startTime;

        protected InternalSession(SessionSettings settings) : base(settings)
        {
            this.startTime = new TimeSpan(System.DateTime.Now.Ticks);
        }

        protected override void CancelCore()
        {
            IsCanceled = State == SessionState.Started ? false : true;
        }

        /// <summary>
        /// Tears down in the reverse order of OpenCore. The first failed step returns its Result at
        /// once and the rest are skipped, so a failed Disconnect leaves State at
        /// DisconnectionFailed and Uninitialize never runs.
        /// </summary>
        protected override Result CloseCore()
        {
            Result r;

            if (!(r = Stop()).Succeeded)
                return r;

            if (!(r = Disconnect()).Succeeded)
                return r;

            if (!(r = Uninitialize()).Succeeded)
                return r;
            
            return Result.Success;
        }

        /// <summary>
        /// Each step wrapper follows one pattern: set the in-progress state, call the overridable
        /// hook, then pick the success or failure state from the hook's Result.
        /// </summary>
        protected Result Connect()
        {
            this.State = SessionState.Connecting;
            Result r = this.ConnectCore();
            this.State = r.Succeeded ? SessionState.Connected : SessionState.ConnectionFailed;
            return r;
        }
        
        /// <summary>
        /// Default hooks return success, so a subclass with nothing to do for a step still passes
        /// through that step's states.
        /// </summary>
        protected virtual Result ConnectCore()
        {
            return Result.Success;
        }

        protected Result Disconnect()
        {
            this.State = SessionState.Disconnecting;
            Result r = this.DisconnectCore();
            this.State = r.Succeeded ? SessionState.Disconnected : SessionState.DisconnectionFailed;
            return r;
        }

        protected virtual Result DisconnectCore()
        {
            return Result.Success;
        }

        protected Result Initialize()
        {
            this.State = SessionState.Initializing;
            Result r = this.InitializeCore();
            this.State = r.Succeeded ? SessionState.Initialized : SessionState.InitializationFailed;
            return r;
        }

        protected virtual Result InitializeCore()
        {
            return Result.Success;
        }

        /// <summary>
        /// Builds up in the order Initialize, Connect, Start. A failed step returns its Result and
        /// the later steps are skipped, so a failed Connect leaves State at ConnectionFailed and
        /// Start is never called.
        /// </summary>
        protected override Result OpenCore()
        {
            Result r;

            if (!(r = Initialize()).Succeeded)
                return r;

            if (!(r = Connect()).Succeeded)
                return r;

            if (!(r = Start()).Succeeded)
                return r;

            return r;
        }

        protected Result Start()
        {
            this.State = SessionState.Starting;
            Result r = this.StartCore();
            this.State = r.Succeeded ? SessionState.Started : SessionState.StartFailed;
            return r;
        }

        protected virtual Result StartCore()
        {
            return Result.Success;
        }

        protected Result Stop()
        {
            this.State = SessionState.Stopping;
            Result r = this.StopCore();
            this.State = r.Succeeded ? SessionState.Stopped : SessionState.StopFailed;
            return r;
        }

        protected virtual Result StopCore()
        {
            return Result.Success;
        }

        protected Result Uninitialize()
        {
            this.State = SessionState.Uninitializing;
            Result r = this.UninitializeCore();
            this.State = r.Succeeded ? SessionState.Uninitialized : SessionState.UninitializationFailed;
            return r;
        }

        protected virtual Result UninitializeCore()
        {
            return Result.Success;
        }
    }

    public abstract class Session : ComponentObject
    {
        public abstract SessionSettings SessionSettings
        {
            get;
        }

        public delegate void StateChangedEventHandler(Session session, SessionState state);

        public event StateChangedEventHandler OnStateChanged;

        public string DisplayName { get; }
        public Guid ID { get; }
        /// <summary>
        /// Set only by subclasses, for example through CancelCore; TerminalSession reads it before
        /// it builds its control.
        /// </summary>
        public bool IsCanceled { get; protected set; }
        /// <summary>
        /// The setter raises OnStateChanged synchronously on the calling thread, and only when the
        /// value differs, so assigning the same state twice notifies once.
        /// </summary>
        public SessionState State
        {
            get { return state; }
            protected set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.OnStateChanged?.Invoke(this, state);
                }
            }
        }
        private SessionState state;

        protected abstract void CancelCore();

        protected Session(SessionSettings settings)
        {
            this.DisplayName = settings.DisplayName;
            // Each instance gets a fresh Guid, so two sessions built from the same settings still
            // have distinct IDs.
            this.ID = Guid.NewGuid();
            this.IsCanceled = false;
        }

        /// <summary>
        /// Passes from Cancelling to Cancelled around CancelCore and reports success whatever
        /// CancelCore decides; the outcome is read from IsCanceled.
        /// </summary>
        public virtual Result Cancel()
        {
            this.State = SessionState.Cancelling;
            this.CancelCore();
            this.State = SessionState.Cancelled;
            return Result.Success;
        }

        /// <summary>
        /// Calls CloseCore and OpenCore directly rather than Close and Open, so State goes from
        /// Reconnecting through the step states without Closing, Closed or Opening. A 500 ms pause
        /// separates the two calls. State becomes Opened only when both succeed; otherwise it stays
        /// at the failure state of the failed step, and that step's Result is returned.
        /// </summary>
        public Result Reconnect()
        {
            this.State = SessionState.Reconnecting;
            Result r = this.CloseCore();

            if (!r.Succeeded)
                return r;

            System.Threading.Thread.Sleep(500);
            r = this.OpenCore();

            if (!r.Succeeded)
                return r;

            this.State = SessionState.Opened;
            return r;
        }

        protected abstract Result CloseCore();

        /// <summary>
        /// The Result is passed back unchanged and State ends at Closed either way, so listeners
        /// may see a failure state such as StopFailed followed by Closed.
        /// </summary>
        public virtual Result Close()
        {
            this.State = SessionState.Closing;
            Result r = this.CloseCore();
            this.State = SessionState.Closed;
            return r;
        }

        protected abstract Result OpenCore();

        public virtual Result Open()
        {
            this.State = SessionState.Opening;
            Result r = this.OpenCore();
            this.State = SessionState.Opened;
            return r;
        }
    }
}
