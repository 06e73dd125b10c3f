/*
 * Runs delegates on the application's main thread, directly when already there and otherwise
 * through the marshalling methods a platform subclass supplies. A null delegate does nothing and
 * yields default. On the main thread even the async variants run the delegate synchronously before
 * returning their task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Managers
{
    public abstract class ThreadManager : Manager
    {
        /// <summary>
        /// The main thread is taken to be the one with managed thread ID 1; IsMainThread is
        /// virtual, so a subclass can decide otherwise.
        /// </summary>
        private const int MainThreadId = 1;

        public virtual bool IsMainThread => Thread.CurrentThread.ManagedThreadId == MainThreadId;

        public void InvokeOnMainThread(Action action)
        {
            if (action == null)
                return;
            if (IsMainThread)
                action();
            else
                InvokeOnMainThreadCore(action);
        }
        public T InvokeOnMainThread<T>(Func<T> action)
        {
            if (action == null)
                return default;
            if (IsMainThread)
                return action();
            else
                return InvokeOnMainThreadCore(action);
        }
        public async Task InvokeOnMainThreadAsync(Action action)
        {
            if (action == null)
                return;
            if (IsMainThread)
                action();
            else
                await InvokeOnMainThreadCoreAsync(action);
        }
        public async Task<T> InvokeOnMainThreadAsync<T>(Func<T> action)
        {
            if (action == null)
                return default;
            if (IsMainThread)
                return action();
            else
                return await InvokeOnMainThreadCoreAsync(action);
        }

        protected abstract void InvokeOnMainThreadCore(Action action);
        protected abstract T InvokeOnMainThreadCore<T>(Func<T> action);
        protected abstract Task InvokeOnMainThreadCoreAsync(Action action);
        protected abstract Task<T> InvokeOnMainThreadCoreAsync<T>(Func<T> action);
    }
}
