// Stand-in for the Jam.Shell library: the background work of the shell controls (folder listings).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Jam.Shell
{
    public sealed class WorkerThreadPool
    {
        private readonly object sync = new object();
        private readonly List<Task> running = new List<Task>();
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        private WorkerThreadPool()
        {
        }

        public static WorkerThreadPool Instance { get; } = new WorkerThreadPool();

        /// <summary>
        /// Cancels the queued and running work; with wait, returns once the running work has ended.
        /// </summary>
        public void TerminateProcessing(bool wait)
        {
            Task[] tasks;
            lock (sync)
            {
                cancellation.Cancel();
                cancellation = new CancellationTokenSource();
                tasks = running.ToArray();
            }

            if (wait)
            {
                try
                {
                    Task.WaitAll(tasks);
                }
                catch (AggregateException)
                {
                    // Cancelled or failed work has ended too.
                }
            }
        }

        internal void Queue(Action<CancellationToken> work)
        {
            lock (sync)
            {
                CancellationToken token = cancellation.Token;
                Task task = Task.Run(() => work(token), token);
                running.Add(task);
                task.ContinueWith(done =>
                {
                    lock (sync)
                    {
                        running.Remove(done);
                    }
                });
            }
        }
    }
}
