using System;
using System.Threading;
using System.Windows.Threading;

namespace FAT.Application.Helpers
{
    public class ThreadHelper
    {
        private Thread _thread;
        public static ThreadHelper Instance { get; private set; }
        private object _sync = new object();

        /// <summary>
        /// Starts a single STA thread with its own dispatcher on first use and blocks until that
        /// dispatcher exists, so the first BeginInvoke has something to post to.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get
            {
                // Checked and started under the lock, so concurrent first callers start one thread
                // and all wait for its dispatcher; the PulseAll from DispatcherStarted cannot come
                // before a Wait has released the lock.
                lock (_sync)
                {
                    if (_thread == null)
                    {
                        _thread = new Thread(OnStart) { Name = "NewThread" };
                        _thread.SetApartmentState(ApartmentState.STA);
                        _thread.IsBackground = true;
                        _thread.Start();
                    }
                    while (Dispatcher.FromThread(_thread) == null)
                        Monitor.Wait(_sync);
                }

                return Dispatcher.FromThread(_thread);
            }
        }

        private ThreadHelper()
        {
        }

        static ThreadHelper()
        {
            Instance = new ThreadHelper();
        }

        public void DoEvents(Dispatcher dispatcher)
        {
            // Blocks until the given dispatcher has run its work queued above Background priority,
            // which lets pending rendering and input go through first.
            dispatcher.Invoke(() => { }, DispatcherPriority.Background);
        }

        public DispatcherOperation RunOnThread(Action act)
        {
            return Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
        }

        public DispatcherOperation RunOnThread<T>(Func<T> act)
        {
            return Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
        }

        public DispatcherOperation RunOnThreadDelayed<T>(Func<T> act, params object[] list)
        {
            // Inactive priority means the work is queued but not run until its priority is raised.
            return Dispatcher.BeginInvoke(act, DispatcherPriority.Inactive, list);
        }

        public DispatcherOperation RunOnThreadDelayed(Action act, params object[] list)
        {
            return Dispatcher.BeginInvoke(act, DispatcherPriority.Inactive, list);
        }

        private void OnStart(object arg)
        {
            // The signal is queued before Run, so it fires only once the dispatcher loop is
            // actually pumping.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(DispatcherStarted));
            Dispatcher.Run();
        }

        private void DispatcherStarted()
        {
            lock (_sync)
            {
                Monitor.PulseAll(_sync);
            }
        }
    }
}
