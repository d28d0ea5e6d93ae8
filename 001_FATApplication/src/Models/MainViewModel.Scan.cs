/*
 * Scan part of the main view model: the start-scan wizard's outcome starts a scan of the targets
 * it stored, on a background task; its progress, stopping it, its end (the result shown, previous
 * scans reloaded, the completion events) and the e-mail subscription for the shown scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using APTAT.Application.Services.EventArgs;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore.Directory;
using FAT.Application.Messages;
using FAT.Application.Messages.AppMessages;
using FAT.Application.Models.Apt;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;

namespace FAT.Application.Models
{
    public partial class MainViewModel
    {
        private readonly Dictionary<Guid, ScanProgressItem> _progressByComputer = new Dictionary<Guid, ScanProgressItem>();
        private bool? _isScanInProgress = false;
        private bool _showResult;
        private double _scanProgress;
        private ScanStage _currentScanStage;
        private string _scanStatusMessage;
        private int _scannedFilesCount;
        private int _foundMalwareCount;
        private string _email;
        private CancellationTokenSource _scanCancellation;
        private Task _scanTask = Task.CompletedTask;
        private DelegateCommand _startScanCommand;
        private DelegateCommand _stopScanCommand;
        private DelegateCommand _submitEmailCommand;

        public event EventHandler ScanProcessCompleted;

        /// <summary>
        /// Raised when the lookups of a scan have ended, with the error that ended them, if any.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ValkyrieAnalyzeCompleted;

        /// <summary>
        /// Opens the start-scan wizard; its outcome (the quick-scan flag) starts the scan.
        /// </summary>
        public ICommand StartScanCommand => _startScanCommand;

        /// <summary>
        /// Asks for confirmation, then stops the running scan.
        /// </summary>
        public ICommand StopScanCommand => _stopScanCommand;

        public ICommand SubmitEmailCommand => _submitEmailCommand;

        /// <summary>
        /// True while a scan runs, null while its targets are gathered, false otherwise.
        /// </summary>
        public bool? IsScanInProgress
        {
            get { return _isScanInProgress; }
            private set
            {
                _isScanInProgress = value;
                RaisePropertyChanged(@"IsScanInProgress");
                _startScanCommand.RaiseCanExecuteChanged();
                _stopScanCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Whether the last scan's result window should open: it ended and was not stopped.
        /// </summary>
        public bool ShowResult
        {
            get { return _showResult; }
            private set
            {
                _showResult = value;
                RaisePropertyChanged(@"ShowResult");
            }
        }

        /// <summary>
        /// Percentage of the whole operation done, 0 to 100.
        /// </summary>
        public double ScanProgress
        {
            get { return _scanProgress; }
            private set
            {
                _scanProgress = value;
                RaisePropertyChanged(@"ScanProgress");
            }
        }

        /// <summary>
        /// Stage of the computer being scanned.
        /// </summary>
        public ScanStage CurrentScanStage
        {
            get { return _currentScanStage; }
            private set
            {
                _currentScanStage = value;
                RaisePropertyChanged(@"CurrentScanStage");
            }
        }

        /// <summary>
        /// The message of the computer last reported (e.g. why it could not be scanned); null when
        /// it has none.
        /// </summary>
        public string ScanStatusMessage
        {
            get { return _scanStatusMessage; }
            private set
            {
                _scanStatusMessage = value;
                RaisePropertyChanged(@"ScanStatusMessage");
            }
        }

        /// <summary>
        /// Files with a verdict so far, over all computers.
        /// </summary>
        public int ScannedFilesCount
        {
            get { return _scannedFilesCount; }
            private set
            {
                _scannedFilesCount = value;
                RaisePropertyChanged(@"ScannedFilesCount");
            }
        }

        public int FoundMalwareCount
        {
            get { return _foundMalwareCount; }
            private set
            {
                _foundMalwareCount = value;
                RaisePropertyChanged(@"FoundMalwareCount");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(@"Email");
                _submitEmailCommand.RaiseCanExecuteChanged();
            }
        }

        private void InitScan()
        {
            _startScanCommand = new DelegateCommand(o => MessageManager.Instance.PublishMessage(new AppMessage<object>
            {
                Type = MessageTypes.StartScan,
                Action = quick => StartScan((quick as bool?).GetValueOrDefault())
            }), o => IsScanInProgress == false);
            _stopScanCommand = new DelegateCommand(o => MessageManager.Instance.PublishMessage(new AppMessage<object>
            {
                Type = MessageTypes.StopScan,
                Action = _ => StopRunningScanAsync()
            }), o => IsScanInProgress == true);
            _submitEmailCommand = new DelegateCommand(o => SubmitEmailAsync(), o => CurrentScanAvailable && !string.IsNullOrWhiteSpace(Email));
            _aptService.ProgressChanged += OnScanProgressChanged;
        }

        /// <summary>
        /// Scans the targets the wizard stored. Custom options are taken once: they are cleared so a
        /// later quick or full scan does not reuse them.
        /// </summary>
        internal void StartScan(bool isQuickScan)
        {
            IsScanInProgress = null;
            var targets = (_storage.GetValue<IEnumerable>("CheckedDirectoryItems") ?? new object[0]).OfType<DirectoryItem>().ToList();
            var source = _storage.GetValue<DevicesSourceDescription>("DevicesSourceDescription");
            var customOptions = _storage.GetValue<CustomScanOptions>("CustomScanOptions");
            _storage.SetValue("CustomScanOptions", null);

            var cancellation = new CancellationTokenSource();
            _scanCancellation = cancellation;
            lock (_progressByComputer)
                _progressByComputer.Clear();
            ScanProgress = 0;
            CurrentScanStage = ScanStage.NotStarted;
            ScannedFilesCount = 0;
            FoundMalwareCount = 0;
            ScanStatusMessage = null;
            IsScanInProgress = true;
            _scanTask = Task.Run(() => _aptService.ScanAsync(targets, source, isQuickScan, customOptions, cancellation.Token))
                .ContinueWith(t => Post(() => OnScanEnded(t)));
        }

        /// <summary>
        /// Completes at once when no scan runs; otherwise cancels it and completes when it has ended.
        /// </summary>
        private Task StopRunningScanAsync()
        {
            if (_scanTask.IsCompleted)
                return Task.CompletedTask;
            _scanCancellation.Cancel();
            return _scanTask;
        }

        private void OnScanProgressChanged(object sender, ScanProgressItem item)
        {
            Post(() =>
            {
                lock (_progressByComputer)
                {
                    _progressByComputer[item.ComputerGuid] = item;
                    ScannedFilesCount = _progressByComputer.Values.Sum(p => p.TotalFilesCount);
                    FoundMalwareCount = _progressByComputer.Values.Sum(p => p.MalwareFilesCount);
                }
                ScanProgress = item.ProgressPercentage;
                CurrentScanStage = item.ScanStage;
                ScanStatusMessage = item.StatusMessage;
            });
        }

        private void OnScanEnded(Task<ScanOperationResult> scan)
        {
            var error = scan.IsFaulted ? scan.Exception.InnerException : null;
            ShowResult = error == null && scan.Result.ScanOperation.Status != ScanStatusEnum.Canceled;
            if (error == null)
            {
                ShowScanResult(scan.Result);
                PreviousScansViewModel.Reload();
            }
            IsScanInProgress = false;
            ScanProcessCompleted?.Invoke(this, EventArgs.Empty);
            // MainView shows these two kinds through ValkyrieAnalyzeCompleted; any other failure,
            // such as an unreachable service, goes to ErrorOccurred.
            if (error != null && !(error is InvalidOperationException || error is ValkyrieRegistrationFailedException))
                RaiseError(error);
            ValkyrieAnalyzeCompleted?.Invoke(this, new ErrorEventArgs(error));
        }

        /// <summary>
        /// Subscribes the e-mail address to the shown scan's report; a failure goes to ErrorOccurred.
        /// </summary>
        internal Task SubmitEmailAsync()
        {
            var request = new SubscribeEmailRequest
            {
                ScanId = CurrentScanResult?.ScanOperation?.AptScanId,
                CustomerEmails = new[] { Email?.Trim() },
                SalesmanEmails = new string[0]
            };
            return Task.Run(() =>
            {
                request.ApiKey = _aptService.GetApiKey();
                var response = _valkyrie.SubmitEmail(request);
                if (response.ReturnCode != ErrorCodesEnum.Success)
                    throw response.Error ?? new InvalidOperationException("The e-mail subscription failed: " + response.ResultDescription);
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    RaiseError(t.Exception.InnerException);
            });
        }
    }
}
