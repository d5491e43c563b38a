using System;
using System.Threading;

namespace Handy.Threading
{
    /// <summary>
    /// Pause, resume and skip for work that runs on other threads. The work calls WaitIfPaused
    /// between its steps and stops when IsSkiped is set; subclasses hand the calls on through
    /// the On... methods.
    /// </summary>
    public class ThreadControl
    {
        private readonly ManualResetEvent _runSignal = new ManualResetEvent(true);

        public bool IsSkiped { get; private set; }

        public void PauseThread()
        {
            _runSignal.Reset();
            OnThreadPaused();
        }

        public void ResumeThread()
        {
            _runSignal.Set();
            OnThreadResumed();
        }

        /// <summary>
        /// Skips the work (a paused one is let go), then calls back.
        /// </summary>
        public void SkipThread(ThreadHandle handle, Action skipedCallback)
        {
            IsSkiped = true;
            _runSignal.Set();
            OnCurretnThreadSkiped(handle);
            skipedCallback?.Invoke();
        }

        /// <summary>
        /// Blocks while paused; false when the work was skiped.
        /// </summary>
        protected bool WaitIfPaused()
        {
            _runSignal.WaitOne();
            return !IsSkiped;
        }

        public virtual void OnThreadPaused()
        {
        }

        public virtual void OnThreadResumed()
        {
        }

        public virtual void OnCurretnThreadSkiped(ThreadHandle handle)
        {
        }
    }
}
