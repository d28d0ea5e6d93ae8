/*
 * The main window's view model, shared by MainView, the result and discovery views and the
 * wizards (as IMainViewModel). This part holds the constructor, loading at start (previous scans,
 * stored ports and proxy, auto discovery, statistics), closing, the Options values, auto discovery
 * and the credentials the wizards hand over. The scan, results and reports parts are in the other
 * MainViewModel.*.cs files. No WPF type is used: work ending on another thread comes back through
 * the SynchronizationContext captured in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using APTAT.Common;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using APTAT.DeploymentUx.Directory;
using FAT.Application.Properties;
using FAT.Application.Services;
using Valkyrie.WebApiProvider;

namespace FAT.Application.Models
{
    public partial class MainViewModel : ViewModel, IMainViewModel
    {
        private readonly IAptService _aptService;
        private readonly IDataService _dataService;
        private readonly IStorageService _storage;
        private readonly ITargetsDiscoveryService _discovery;
        private readonly IStatisticsService _statistics;
        private readonly IProxySettingsViewModel _proxySettings;
        private readonly IValkyrieWebApiProvider _valkyrie;
        private readonly SynchronizationContext _syncContext;

        private string _tcpPort;
        private string _udpPort;
        private bool _isAutoDiscoveryInProgress;
        private bool? _selectDiscoveryResults = false;
        /// <summary>
        /// 1 once a close action has run: closing is final.
        /// </summary>
        private int _closed;

        public event EventHandler<DomainEventArgs> ErrorOccurred;

        public MainViewModel(IAptService aptService, IDataService dataService, IStorageService storage, ITargetsDiscoveryService discovery, IStatisticsService statistics, IProxySettingsViewModel proxySettings, IValkyrieWebApiProvider valkyrie)
        {
            _aptService = aptService;
            _dataService = dataService;
            _storage = storage;
            _discovery = discovery;
            _statistics = statistics;
            _proxySettings = proxySettings;
            _valkyrie = valkyrie;
            _syncContext = SynchronizationContext.Current;

            DiscoveryResults = new ObservableCollection<DeploymentTarget>();
            OnLoadedCommand = new DelegateCommand(OnLoaded);

            PreviousScansViewModel = new PreviousScansViewModel(dataService);
            InitScan();
            InitResults();
        }

        /// <summary>
        /// Run once by MainWindow.CallOnLoaded, after the licence check.
        /// </summary>
        public ICommand OnLoadedCommand { get; private set; }

        public IProxySettingsViewModel ProxySettings
        {
            get { return _proxySettings; }
        }

        public string TcpPort
        {
            get { return _tcpPort; }
            set
            {
                _tcpPort = value;
                RaisePropertyChanged(@"TcpPort");
            }
        }

        public string UdpPort
        {
            get { return _udpPort; }
            set
            {
                _udpPort = value;
                RaisePropertyChanged(@"UdpPort");
            }
        }

        public ObservableCollection<DeploymentTarget> DiscoveryResults { get; private set; }

        /// <summary>
        /// The select-all state of the DiscoveryResults view (null: some selected).
        /// </summary>
        public bool? SelectDiscoveryResults
        {
            get { return _selectDiscoveryResults; }
            set
            {
                _selectDiscoveryResults = value;
                RaisePropertyChanged(@"SelectDiscoveryResults");
            }
        }

        public bool IsAutoDiscoveryInProgress
        {
            get { return _isAutoDiscoveryInProgress; }
            private set
            {
                _isAutoDiscoveryInProgress = value;
                RaisePropertyChanged(@"IsAutoDiscoveryInProgress");
            }
        }

        public string Login { get; set; }

        public string Password { get; set; }

        public string CurrentDomainName
        {
            get { return Environment.UserDomainName; }
        }

        public WizardStepEnum CurrentStep { get; set; }

        public bool ValidateCredentials(out string errorMessage)
        {
            errorMessage = string.IsNullOrWhiteSpace(Login) ? "Please enter the user name"
                : string.IsNullOrEmpty(Password) ? "Please enter the password" : null;
            return errorMessage == null;
        }

        /// <summary>
        /// Stores the ports of the Options window. Nothing on the deployment side takes them yet.
        /// </summary>
        public void OnPortChanged(ushort udpPort, ushort tcpPort)
        {
            try
            {
                _dataService.SaveSettings("ports", new PortSettings { Udp = udpPort, Tcp = tcpPort });
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
        }

        /// <summary>
        /// Stops discovery, statistics and a running scan, then runs onClosed on the UI context.
        /// MainView calls this again when the stopped scan reports its end; only the first action
        /// to come due runs.
        /// </summary>
        public void OnAppClose(Action onClosed)
        {
            StopAutoDiscovery();
            _statistics.Stop();
            StopRunningScanAsync().ContinueWith(t =>
            {
                if (Interlocked.Exchange(ref _closed, 1) == 0)
                    Post(onClosed);
            });
        }

        private void OnLoaded(object arg)
        {
            PreviousScansViewModel.Reload();
            var ports = _dataService.LoadSettings<PortSettings>("ports");
            if (ports != null)
            {
                TcpPort = ports.Tcp.ToString();
                UdpPort = ports.Udp.ToString();
            }
            _proxySettings.Load();
            StartAutoDiscovery();
            _statistics.Start();
        }

        /// <summary>
        /// Discovers the computers of the ranges in the autoDiscoveryRanges setting (empty: this
        /// machine's own subnets). Entries the IP wizard would refuse are traced and skipped.
        /// </summary>
        private async void StartAutoDiscovery()
        {
            IsAutoDiscoveryInProgress = true;
            DiscoveryResults.Clear();
            try
            {
                var setting = Settings.Default.autoDiscoveryRanges;
                var ranges = string.IsNullOrWhiteSpace(setting)
                    ? (await _discovery.GetTargetRanges()).Select(r => string.Join("/", r.Item1, r.Item2))
                    : setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim());
                var validator = new IpAddressValidator();
                var addresses = new List<IpAddressWrapper>();
                foreach (var range in ranges)
                {
                    var address = new IpAddressWrapper();
                    string message;
                    try
                    {
                        address.Text = range;
                    }
                    catch (ValidationException e)
                    {
                        LogHelper.Trace(TraceEventType.Warning, "Auto discovery skips " + range + ": " + e.Message);
                        continue;
                    }
                    if (validator.Validate1(address, out message) && validator.Validate2(address, out message))
                        addresses.Add(address);
                    else
                        LogHelper.Trace(TraceEventType.Warning, "Auto discovery skips " + range + ": " + message);
                }
                if (addresses.Count == 0 || !IsAutoDiscoveryInProgress)
                {
                    IsAutoDiscoveryInProgress = false;
                    return;
                }
                _discovery.GetByIpAddressesCompleted += OnAutoDiscoveryCompleted;
                _discovery.GetByIpAddresses(addresses, local => { }, new OperationContext { UserState = this });
            }
            catch (Exception e)
            {
                LogHelper.Trace(TraceEventType.Error, "Auto discovery failed: " + e);
                StopAutoDiscovery();
            }
        }

        private void OnAutoDiscoveryCompleted(object sender, GetByIpAddressEventArgs e)
        {
            var context = e.UserState as OperationContext;
            // The wizards share the discovery service; their completions are not ours.
            if (context == null || context.UserState != this)
                return;
            Post(() =>
            {
                if (!IsAutoDiscoveryInProgress)
                    return;
                StopAutoDiscovery();
                if (e.Exception != null)
                {
                    LogHelper.Trace(TraceEventType.Error, "Auto discovery failed: " + e.Exception);
                    return;
                }
                foreach (var item in e.Items.OrderBy(o => o.Name))
                    DiscoveryResults.Add(new DeploymentTarget { Name = item.Name, IPAddress = item.IPAddress, IsOnline = item.IsOnline, IsLocal = item.IsLocalComputer });
                SelectDiscoveryResults = false;
            });
        }

        /// <summary>
        /// Discovery has no cancel: stopping drops its completion.
        /// </summary>
        private void StopAutoDiscovery()
        {
            _discovery.GetByIpAddressesCompleted -= OnAutoDiscoveryCompleted;
            IsAutoDiscoveryInProgress = false;
        }

        /// <summary>
        /// Raises ErrorOccurred on the UI context.
        /// </summary>
        private void RaiseError(Exception e)
        {
            Post(() => ErrorOccurred?.Invoke(this, new DomainEventArgs { Exception = e }));
        }

        /// <summary>
        /// Runs the action on the captured context, or at once when there is none.
        /// </summary>
        private void Post(Action action)
        {
            if (_syncContext != null)
                _syncContext.Post(state => action(), null);
            else
                action();
        }

        /// <summary>
        /// The stored form of the ports.
        /// </summary>
        public class PortSettings
        {
            public ushort Udp { get; set; }
            public ushort Tcp { get; set; }
        }
    }
}
