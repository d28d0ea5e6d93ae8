/*
 * Starts the application as a single instance, shows a splash window and hands three actions to
 * ThreadHelper.RunOnThread. One action shows the splash. One loads app resources and registers and
 * verifies the dependency modules. One reads the licence version from the assembly and the
 * accepted one from the machine registry. A dispatcher timer polls until the last two have stored
 * their results, then opens the main window and either shows the licence window or starts the main
 * model. UI-thread exceptions are logged and marked handled; other unhandled exceptions are only
 * logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using APTAT.Common;
using APTAT.Core;
using APTAT.DAL;
using APTAT.DeploymentCore;
using FAT.Application.Attributes;
using FAT.Application.Helpers;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Named system-wide event used only as a single-instance marker. It is kept in a field so
        /// the handle stays open until OnExit disposes it.
        /// </summary>
        private EventWaitHandle _event;
        private SplashWindow _splash;
        private EULAWindow _eula;
        /// <summary>
        /// Set only after modules are registered and verified. Together with _eulaVersion, it is
        /// what TimerTick waits for.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Holds the version stored in the registry, while _eulaCurrentVersion holds the one from
        /// the assembly attribute. TimerTick compares them with ordinal string equality.
        /// </summary>
        private string _eulaVersion;
        private string _eulaCurrentVersion;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;

            // createdNew comes back false when another process already holds an event with this
            // name, so a second launch stops here.
            _event = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\8F24B2C3-13A4-490A-ACD5-0D68C7BAEA81", out createdNew);

            if (!createdNew)
            {
                MessageBox.Show("Forensic Analysis Tool is already running.", "Forensic Analysis Tool");
                // Shutdown does not end this method at once, so the return skips the splash, timer
                // and handler setup for the second instance.
                Current.Shutdown();
                base.OnStartup(e);
                return;
            }
            ThreadHelper.Instance.RunOnThread(ShowSplash);

            ThreadHelper.Instance.RunOnThread(() =>
            {
                Current.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri("/ForensicAnalysisTool;component/AppResources.xaml", UriKind.RelativeOrAbsolute)
                });

                CompositionHelper.Instance.RegisterModules(new[]
                                                           {
                                                               typeof(APTAT.Common.DependencyLocator),
                                                               typeof(APTAT.DeploymentCore.DependencyLocator),
                                                               typeof(APTAT.DAL.DependencyLocator.DependencyLocator),
                                                               typeof(APTAT.Core.DependencyLocator.DependencyLocator),
                                                               typeof(DependencyLocator)
                                                           });

                // Verify runs before the flag is set, so if it throws, _initialized stays false
                // and TimerTick never opens the main window.
                CompositionHelper.Instance.Verify();
                _initialized = true;
            });


            ThreadHelper.Instance.RunOnThread(() =>
            {
                _eulaCurrentVersion = typeof(EULAVersionAttribute).Assembly.GetEULAVersionAttribute();
                using (var securityKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PELREVO\FAT"))
                {
                    // null in _eulaVersion means "not read yet". A missing key or value stores an
                    // empty string so TimerTick can go on.
                    if (securityKey != null)
                        _eulaVersion = securityKey.GetValue("EULAVersion") as string ?? string.Empty;
                    else
                        _eulaVersion = string.Empty;
                }
            });

            // Ticks every 1500 ms on the app dispatcher. Each tick does nothing until both startup
            // actions have stored their results.
            var timer = new DispatcherTimer(DispatcherPriority.Normal, Current.Dispatcher) { Interval = TimeSpan.FromMilliseconds(1500) };
            timer.Tick += TimerTick;
            timer.Start();

            Current.DispatcherUnhandledException += AppDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            InitTraceListener();
            base.OnStartup(e);
        }

        private void ShowSplash()
        {
            _splash = new SplashWindow();
            _splash.Show();
        }

        /// <summary>
        /// Works in two phases. On the first ready tick _eula is null, so a main window is shown.
        /// Its Loaded handler does one of two things. If the versions differ, for example "1.0"
        /// stored and "1.1" current, it creates an unshown licence window. If they match, it stops
        /// the timer, closes the splash and calls CallOnLoaded. On the next tick _eula is set, so
        /// the timer stops, the splash closes and the licence window opens modally.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            if (_initialized && _eulaVersion!=null)
            {
                if (_eula != null)
                {
                    (sender as DispatcherTimer).Stop();
                    // Invoke runs Close on the dispatcher that owns the splash, as WPF requires
                    // for a window. The ?. skips the whole call when no splash exists.
                    _splash?.Dispatcher.Invoke(_splash.Close);
                    _eula.ShowDialog();
                }
                else
                {
                    var window = new MainWindow();
                    window.Loaded += (s, a) =>
                    {
                        if (!string.Equals(_eulaCurrentVersion, _eulaVersion))
                        {
                            _eula = new EULAWindow { Owner = window };
                        }
                        else
                        {
                            (sender as DispatcherTimer).Stop();
                            _splash?.Dispatcher.Invoke(_splash.Close);
                            Dispatcher.Yield();
                            window.CallOnLoaded();
                        }
                    };
                    window.Show();
                    window.Activate();
                }
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Closing the handle lets a later launch create the named event anew once no other
            // process holds it.
            _event?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Creates the log folder chain under common application data one level at a time. It then
        /// attaches a file listener so System.Diagnostics.Trace output goes to trace.log.
        /// </summary>
        private void InitTraceListener()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelrevo");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, "FAT");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, "trace.log");

            Trace.Listeners.Add(new TextWriterTraceListener(path, "FATListener"));
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The AppDomain event cannot keep the process alive, so this only logs. Concat treats
            // the null branch as empty when there is no inner exception.
            LogHelper.Trace(TraceEventType.Error, string.Concat(e.ExceptionObject, e.ExceptionObject is Exception exception && exception.InnerException != null ? "\n InnerException : " + exception.InnerException : null));
        }

        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the app running after an exception on the UI
            // thread.
            e.Handled = true;
            LogHelper.Trace(TraceEventType.Error, string.Concat(e.Exception, e.Exception.InnerException != null ? "\n InnerException :" + e.Exception.InnerException : null));
        }
    }
}
