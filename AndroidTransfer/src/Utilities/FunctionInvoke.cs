/*
 * Runs a callback on a chosen thread: synchronously on the WPF application's dispatcher, on a
 * thread-pool task with an optional delay, or on a new named background thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AndroidTransfer.Utilities
{
    public static class FunctionInvoke
    {
        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the action has finished on the UI thread; when
        /// no WPF Application exists, the action is dropped without running.
        /// </summary>
        public static void InvokeByMainThread(Action action)
        {
            if (action == null)
            {
                return;
            }
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    action();
                }));
            }
        }

        /// <summary>
        /// sleepTime is in milliseconds and is waited out on the pool thread, so the caller returns
        /// at once; 0 means no delay.
        /// </summary>
        public static void InvokeByTaskFactory(Action action, int sleepTime = 0)
        {
            if (action == null)
            {
                return;
            }
            Task.Factory.StartNew(new Action(() =>
            {
                if (sleepTime != 0)
                {
                    Thread.Sleep(sleepTime);
                }
                action();
            }));
        }

        public static void InvokeByThread(Action action, string threadName = null)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                action();
            }));
            if (!string.IsNullOrEmpty(threadName))
            {
                thread.Name = threadName;
            }
            // A background thread does not keep the process alive once the last foreground thread
            // ends.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
