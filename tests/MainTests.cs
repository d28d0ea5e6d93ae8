/*
 * Main view model: closing, the stored options, auto discovery and statistics, through the
 * composed program over a temporary data folder. Discovery covers 127.0.0.1 only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using APTAT.DeploymentCore.Directory;
using FAT.Application;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using FAT.Application.Properties;
using FAT.Application.Services;
using Newtonsoft.Json.Linq;
using Valkyrie.WebApiProvider;
using Xunit;

// The settings and the provider's proxy are process-wide, and these tests change both: test classes
// run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so each test gets its
    /// own data folder. Within one test, the repeated Compose calls share that folder, which is how
    /// a stored value reaches the next start.
    /// </summary>
    public class MainTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format makes the folder name unique. Nothing here creates the folder, so
        /// Dispose checks that it exists before deleting it recursively.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fat-main-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds a fresh composition on each call, so repeated calls act like separate program
        /// starts that share only the data folder and the process-wide settings. A given aptService
        /// is registered after the modules and before Verify, and the close test expects the view
        /// model to use it.
        /// </summary>
        private CompositionHelper Compose(IAptService aptService = null)
        {
            var composition = new CompositionHelper();
            composition.RegisterModules(new[]
            {
                typeof(APTAT.Common.DependencyLocator), typeof(APTAT.DeploymentCore.DependencyLocator),
                typeof(APTAT.DAL.DependencyLocator.DependencyLocator), typeof(APTAT.Core.DependencyLocator.DependencyLocator),
                typeof(DependencyLocator)
            });
            if (aptService != null)
                composition.RegisterSingleton(() => aptService);
            // The folder is set after Verify and before any view model is used. The cast throws
            // InvalidCastException if IDataService resolves to another type.
            composition.Verify();
            ((DataService)composition.Resolve<IDataService>()).Folder = _folder;
            return composition;
        }

        /// <summary>
        /// Polls every 50 ms, at most 200 times, which is about 10 s. It then asserts once more, so
        /// a condition that turns true on the last check still passes, and one that never does
        /// fails here.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// A scan that, once stopped, takes a while to wind down, as a real one does.
        /// </summary>
        private sealed class SlowToStopScan : IAptService
        {
            /// <summary>
            /// Written by the scan task after its wind-down and read from the close callback on
            /// another thread.
            /// </summary>
            public volatile bool Ended;

            /// <summary>
            /// Progress is never raised; the empty accessors let subscribers attach and detach
            /// without effect.
            /// </summary>
            public event EventHandler<ScanProgressItem> ProgressChanged { add { } remove { } }

            public async Task<ScanOperationResult> ScanAsync(IList<DirectoryItem> targets, DevicesSourceDescription source, bool isQuickScan, CustomScanOptions customOptions, CancellationToken token)
            {
                // Waits until the token is cancelled. ContinueWith absorbs the cancelled task, so
                // stopping ends the wait instead of faulting the scan.
                await Task.Delay(Timeout.Infinite, token).ContinueWith(t => { });
                // The 300 ms after cancellation is the wind-down that OnAppClose must wait out
                // before running its action.
                await Task.Delay(300);
                Ended = true;
                return new ScanOperationResult(new ScanOperation { Status = ScanStatusEnum.Canceled }, new IFatScanComputerResult[0]);
            }

            public string GetApiKey() => null;
        }

        [Fact]
        public void OnAppCloseRunsTheActionOnceNothingRunsAndOnlyAfterARunningScanHasStopped()
        {
            // With no scan running, the action is expected to run on its own within 5 s.
            var idle = new ManualResetEventSlim();
            Compose().Resolve<MainViewModel>().OnAppClose(idle.Set);
            Assert.True(idle.Wait(5000));

            var scan = new SlowToStopScan();
            var main = Compose(scan).Resolve<MainViewModel>();
            // IsScanInProgress must already be set when StartScan returns, since the assert
            // follows at once.
            main.StartScan(true);
            Assert.True(main.IsScanInProgress);
            int calls = 0;
            bool scanHadEnded = false;
            // Records whether the wind-down had finished when the action ran, and counts calls
            // atomically because the action may run on another thread.
            Action onClosed = () =>
            {
                scanHadEnded = scan.Ended;
                Interlocked.Increment(ref calls);
            };
            main.OnAppClose(onClosed);
            // MainView calls again when the stopped scan reports its end.
            main.OnAppClose(onClosed);
            WaitFor(() => calls > 0);
            // A third call after the action has run, plus the 300 ms wait, checks that later calls
            // never run the action again: calls must stay 1.
            main.OnAppClose(onClosed);
            Thread.Sleep(300);
            Assert.True(scanHadEnded);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void PortsAndProxyAreStoredAndComeBackAtTheNextStart()
        {
            try
            {
                // First start: nothing stored, nothing fails, no proxy.
                var composition = Compose();
                var main = composition.Resolve<MainViewModel>();
                // Execute(true) runs the load step. With an empty folder, no port is stored and no
                // proxy is applied.
                main.OnLoadedCommand.Execute(true);
                Assert.Null(main.TcpPort);
                Assert.Null(ProxySettings.Proxy);

                // The order is UDP then TCP: the next start reads 50002 back as TcpPort and 5001
                // as UdpPort.
                main.OnPortChanged(5001, 50002);
                var proxy = main.ProxySettings;
                proxy.UseProxy = true;
                proxy.Address = "127.0.0.1";
                proxy.Port = "3128";
                proxy.User = "user";
                proxy.Password = "secret";
                // Apply sets the process-wide proxy from the fields. The address gains the http
                // scheme and a trailing slash, local bypass is on, and the password is read back
                // through Basic credentials.
                proxy.Apply();
                var applied = Assert.IsType<WebProxy>(ProxySettings.Proxy);
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), applied.Address);
                Assert.True(applied.BypassProxyOnLocal);
                Assert.Equal("secret", applied.Credentials.GetCredential(applied.Address, "Basic").Password);
                // This close comes before the bad address below. The next start still reads the
                // earlier address, so the refused value is not stored.
                main.OnAppClose(() => { });

                // A proxy address that is no address is refused and not stored.
                proxy.Address = "http://bad address:x";
                Assert.ThrowsAny<UriFormatException>(() => proxy.Apply());

                // Clearing the process-wide proxy first shows that the next start sets it again
                // from what was stored.
                ProxySettings.Proxy = null;
                main = Compose().Resolve<MainViewModel>();
                main.OnLoadedCommand.Execute(true);
                Assert.Equal("50002", main.TcpPort);
                Assert.Equal("5001", main.UdpPort);
                Assert.Equal("127.0.0.1", main.ProxySettings.Address);
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), Assert.IsType<WebProxy>(ProxySettings.Proxy).Address);
                main.OnAppClose(() => { });

                // Switched off: no proxy from now on, also after a start.
                main.ProxySettings.UseProxy = false;
                // With UseProxy off, Apply clears the proxy at once, and the following start must
                // not restore one.
                main.ProxySettings.Apply();
                Assert.Null(ProxySettings.Proxy);
                main = Compose().Resolve<MainViewModel>();
                main.OnLoadedCommand.Execute(true);
                Assert.Null(ProxySettings.Proxy);
                main.OnAppClose(() => { });
            }
            finally
            {
                // Resets the process-wide proxy whether the test passes or fails, since the
                // provider's calls in other tests use it.
                ProxySettings.Proxy = null;
            }
        }

        [Fact]
        public void AutoDiscoveryFillsDiscoveryResultsFromTheRangesSetting()
        {
            // The two entries after 127.0.0.1 are refused (no address; a range that ends first).
            Settings.Default["autoDiscoveryRanges"] = "127.0.0.1, 127.0.0.300, 127.0.0.9-127.0.0.2";
            try
            {
                // Loading starts discovery in the background: the flag must be set right after
                // Execute returns, and WaitFor then waits for it to clear.
                var main = Compose().Resolve<MainViewModel>();
                main.OnLoadedCommand.Execute(true);
                Assert.True(main.IsAutoDiscoveryInProgress);
                WaitFor(() => !main.IsAutoDiscoveryInProgress);
                // Only the loopback entry yields a result. It must be marked local, named after
                // this machine and left unselected.
                var target = Assert.Single(main.DiscoveryResults);
                Assert.Equal("127.0.0.1", target.IPAddress);
                Assert.True(target.IsLocal);
                Assert.Equal(Environment.MachineName, target.Name);
                Assert.False(target.IsSelected);
                main.OnAppClose(() => { });
            }
            finally
            {
                // Puts the ranges back to the loopback entry alone, pass or fail.
                Settings.Default["autoDiscoveryRanges"] = "127.0.0.1";
            }
        }

        [Fact]
        public void StatisticsAreSentToTheServiceOnlyWhileSwitchedOn()
        {
            // The address and interval are kept to restore later. cmcStatistics is set back to
            // true in finally instead.
            var address = Settings.Default.cmcStatisticsAddress;
            var interval = Settings.Default.sendUpdateTimerIntervalMs;
            using (var host = new ServerHost())
            {
                try
                {
                    Settings.Default["cmcStatisticsAddress"] = host.BaseUri + "cmc_statistics";
                    // A 50 ms interval lets many send attempts fall within the sleeps below.
                    Settings.Default["sendUpdateTimerIntervalMs"] = 50;
                    Settings.Default["cmcStatistics"] = false;
                    var composition = Compose();
                    // One saved scan with 2 computers, 7 files and 1 malware file is what the
                    // first post must report.
                    composition.Resolve<IDataService>().SaveScanOperationResult(new ScanOperationResult(
                        new ScanOperation { OperationUid = Guid.NewGuid(), ComputersCount = 2, TotalFilesCount = 7, MalwareFilesCount = 1 },
                        new IFatScanComputerResult[0]));
                    var statistics = composition.Resolve<IStatisticsService>();
                    statistics.Start();
                    // With cmcStatistics false, 400 ms spans about eight intervals, and no post
                    // may arrive.
                    Thread.Sleep(400);
                    Assert.Empty(host.Server.StatisticsPosts);

                    // Switched on while the service is already running, so the service is expected
                    // to read the setting while it runs and not only at Start.
                    Settings.Default["cmcStatistics"] = true;
                    WaitFor(() => host.Server.StatisticsPosts.Length > 0);
                    // After Stop, the first recorded post is parsed as JSON, and its totals must
                    // match the one saved scan.
                    statistics.Stop();
                    var post = JObject.Parse(host.Server.StatisticsPosts[0]);
                    Assert.Equal(Settings.Default.applicationName, (string)post["applicationName"]);
                    Assert.Equal(1, (int)post["scans"]);
                    Assert.Equal(2, (int)post["computers"]);
                    Assert.Equal(7, (int)post["files"]);
                    Assert.Equal(1, (int)post["malwareFiles"]);

                    // Waits 200 ms for any send already under way, then expects no new post during
                    // the next 300 ms, about six intervals.
                    Thread.Sleep(200);
                    int sent = host.Server.StatisticsPosts.Length;
                    Thread.Sleep(300);
                    Assert.Equal(sent, host.Server.StatisticsPosts.Length);
                }
                finally
                {
                    // Restores the saved address and interval for the tests that follow.
                    Settings.Default["cmcStatisticsAddress"] = address;
                    Settings.Default["sendUpdateTimerIntervalMs"] = interval;
                    Settings.Default["cmcStatistics"] = true;
                }
            }
        }
    }
}
