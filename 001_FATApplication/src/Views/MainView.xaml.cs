/*
 * Code-behind for the main page. It shares the main window's MainViewModel and listens to its
 * events to show error, scan result and confirmation dialogs. It also answers app messages asking
 * for scan start or stop confirmation, or for the visible search box. Menu handlers set the report
 * kind and open report, settings, about and agent windows. Closing happens in two stages.
 * OnAppClose stores the shutdown action, and later scan or analyze completion events pass it back
 * to the view model instead of showing their usual dialogs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Telerik.Windows;
using Telerik.Windows.Controls;
using APTAT.Application.Services.EventArgs;
using APTAT.Core.Valkyrie;
using APTAT.DAL.Types;
using FAT.Application.Extensions;
using FAT.Application.Models;
using FAT.Application.Messages;
using FAT.Application.Messages.AppMessages;
using FAT.Application.Services;

namespace FAT.Application.Views
{
    using Application = System.Windows.Application;

    public partial class MainView
    {
        private MainViewModel _viewModel;
        /// <summary>
        /// Kept so OnScanCompleted can dismiss a stop confirmation that is still open when the scan
        /// ends.
        /// </summary>
        private ConfirmationWindow _confirmation;
        /// <summary>
        /// Non-null once closing was requested. From then on, completion events only forward it to
        /// the view model.
        /// </summary>
        private Action _onCompletedAction;

        public MainView()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Registering only outside the designer keeps design-time instances from receiving
                // messages.
                MessageManager.Instance.RegisterListener(this);
            }

            // Requires the main window's DataContext to already be a MainViewModel. Otherwise
            // _viewModel is null and the subscriptions below throw.
            DataContext = Application.Current.MainWindow.DataContext;
            _viewModel = DataContext as MainViewModel;
            _viewModel.ScanProcessCompleted += OnScanCompleted;
            _viewModel.ErrorOccurred += OnErrorOccurred;
            _viewModel.ValkyrieAnalyzeCompleted += ViewModelOnValkyrieAnalyzeCompleted;
            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != @"CurrentScanAvailable" || !_viewModel.CurrentScanAvailable)
                return;
            // The first shown scan makes SearchTextBox2 the visible box: it takes the list that
            // SearchTextBox filtered. The Computers tab shows each scan; when another tab was
            // shown, it loads and takes the visible box.
            if (SearchTextBox2.Target == null)
                SearchTextBox2.Target = SearchTextBox.Target;
            ResultTabs.SelectedIndex = 0;
        }

        [MessageReceiver]
        public void AcceptMessage(AppMessage<object> message)
        {
            // Only StartScan and StopScan are handled. The callback runs only when the dialog
            // returns true and a callback was supplied. StartScan passes the chosen scan kind as a
            // bool?, and StopScan passes null.
            switch (message.Type)
            {
                case MessageTypes.StartScan:
                    var window = new StartScanWindow();
                    window.Owner = Application.Current.MainWindow;
                    var startResult = window.ShowDialog();
                    if (startResult.HasValue && startResult.Value && message.Action != null)
                        message.Action((bool?)window.IsQuickScan);
                    break;

                case MessageTypes.StopScan:
                    _confirmation = new ConfirmationWindow();
                    _confirmation.Owner = Application.Current.MainWindow;
                    var result = _confirmation.ShowDialog();
                    if (result.HasValue && result.Value && message.Action != null)
                        message.Action(null);
                    break;
            }
        }

        [MessageReceiver]
        public void AcceptMessage(AppMessage<SearchUserControl> message)
        {
            // The caller gets the visible search box: the second once a current scan is shown, the
            // first before that.
            if (_viewModel.CurrentScanAvailable)
                message.Action(SearchTextBox2);
            else
                message.Action(SearchTextBox);
        }

        private void OnErrorOccurred(object sender, DomainEventArgs e)
        {
            var window = new ErrorWindow { Text = { Text = e.Exception.Message }, Owner = Application.Current.MainWindow };
            window.ShowDialog();
        }

        private void OnScanCompleted(object sender, EventArgs e)
        {
            if (_onCompletedAction != null)
            {
                _viewModel.OnAppClose(_onCompletedAction);
                return;
            }
            // A stop confirmation still open when the scan ends is closed with false. Its
            // ShowDialog then returns false and the stop callback is not run.
            if (_confirmation != null && !_confirmation.DialogResult.HasValue)
                _confirmation.DialogResult = false;

            if (_viewModel.ShowResult)
            {
                var window = new ScanResultWindow();
                window.DataContext = _viewModel;
                // The result window gets a function that returns searchGrid, not the grid itself.
                window.GetVisual = () => searchGrid;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
            }
        }
        private void ViewModelOnValkyrieAnalyzeCompleted(object sender, ErrorEventArgs e)
        {
            if (_onCompletedAction != null)
            {
                _viewModel.OnAppClose(_onCompletedAction);
                return;
            }
            if (e.Error == null)
                return;

            // An AggregateException is reduced to its first inner exception. For example, one
            // wrapping InvalidOperationException("x") shows "x". Only InvalidOperationException
            // and ValkyrieRegistrationFailedException are shown; any other error is dropped.
            var error = e.Error as AggregateException;
            var exception = error != null ? error.InnerExceptions.First() : e.Error;

            if (exception is InvalidOperationException || exception is ValkyrieRegistrationFailedException)
            {
                var window = new ErrorWindow();
                window.Text.Text = exception.Message;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// The window header comes from the menu item's Tag. It is null when the Tag is not a
        /// string.
        /// </summary>
        private static void ShowReport(RadMenuItem menuItem)
        {
            var window = new ReportWindow();
            window.Header = menuItem.Tag as string;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void OnExecutiveReportValkyrieClick(object sender, RadRoutedEventArgs e)
        {
            // Each report handler sets the kind on the shared view model, closes the report
            // drop-down, then opens the report window modally.
            _viewModel.SetReportKind(ReportKind.ExecutiveWithValkyrie);
            ReportButton.IsOpen = false;
            ShowReport(sender as RadMenuItem);
        }

        private void OnPerDeviceReportValkyrieClick(object sender, RadRoutedEventArgs e)
        {
            _viewModel.SetReportKind(ReportKind.DetailedPerDeviceWithValkyrie);
            ReportButton.IsOpen = false;
            ShowReport(sender as RadMenuItem);
        }

        private void OnPerProgramReportValkyrieClick(object sender, RadRoutedEventArgs e)
        {
            _viewModel.SetReportKind(ReportKind.DetailedPerProgramWithValkyrie);
            ReportButton.IsOpen = false;
            ShowReport(sender as RadMenuItem);
        }

        public bool IsScanInProgress
        {
            get
            {
                // A null scan state counts as no scan here but as discovery in
                // IsDiscoveryInProgress. MainWindow therefore titles its confirmation "Discovery"
                // for that state.
                return _viewModel.IsScanInProgress.GetValueOrDefault(false);
            }
        }

        public bool IsDiscoveryInProgress
        {
            get
            {
                return _viewModel.IsAutoDiscoveryInProgress || _viewModel.IsScanInProgress == null;
            }
        }

        public void OnAppClose(Action action)
        {
            // Stored before the model call so completion events raised from then on take the close
            // path.
            _onCompletedAction = action;
            BusyContent.Text = "Closing...";
            _viewModel.OnAppClose(action);
        }

        private void OptionsClick(object sender, RoutedEventArgs e)
        {
            int tcp;
            // Old ports are parsed as int and new ones as ushort, and text that fails to parse
            // becomes 0. OnPortChanged takes UDP first and runs only after OK when a value
            // differs. For example, tcp 8080 to 8080 and udp 9000 to 9001 calls
            // OnPortChanged(9001, 8080).
            int.TryParse(_viewModel.TcpPort, out tcp);
            int udp;
            int.TryParse(_viewModel.UdpPort, out udp);
            // The settings window edits the same view model, so TcpPort and UdpPort are read again
            // after it closes.
            var window = new SettingsWindow { Owner = Application.Current.MainWindow, DataContext = DataContext };
            var result = window.ShowDialog();
            if (result.HasValue && result.Value)
            {
                ushort newTcp;
                ushort.TryParse(_viewModel.TcpPort, out newTcp);
                ushort newUdp;
                ushort.TryParse(_viewModel.UdpPort, out newUdp);
                if (newTcp != tcp || newUdp != udp)
                {
                    _viewModel.OnPortChanged(newUdp, newTcp);
                }
            }
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            // Closes the Help drop-down before the modal window opens.
            HelpButton.IsOpen = false;
            var aboutWindow = new AboutWindow{ Owner = Application.Current.MainWindow };
            aboutWindow.ShowDialog();
        }

        private void AgentClick(object sender, RoutedEventArgs e)
        {
            HelpButton.IsOpen = false;
            var agentWindow = new AgentWindow { Owner = Application.Current.MainWindow };
            agentWindow.ShowDialog();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Process.Start is given the full address. Handled marks the navigation request as
            // dealt with.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the current analysis link; Button_Click2 does the same with the link from the
            // previous scans view model.
            Process.Start(new ProcessStartInfo(_viewModel.ValkyrieDetailsLink));
            e.Handled = true;
        }

        private void Button_Click2(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(_viewModel.PreviousScansViewModel.ValkyrieDetailsLink));
            e.Handled = true;
        }

        private void EditEmail(object sender, RoutedEventArgs e)
        {
            email.DelayedFocus();
        }
    }
}
