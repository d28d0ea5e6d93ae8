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
        /// dispatcher is running, so the first BeginInvoke has something to post to.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get
            {
                if (_thread == null)
                {
                    _thread = new Thread(OnStart) { Name = "NewThread" };
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.IsBackground = true;

                    // Start is called while holding the lock, so the Pulse from DispatcherStarted
                    // cannot happen before Wait has released the lock; this is what prevents a
                    // lost wakeup.
                    lock (_sync)
                    {
                        _thread.Start();
                        Monitor.Wait(_sync);
                    }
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
                Monitor.Pulse(_sync);
            }
        }
    }
}
