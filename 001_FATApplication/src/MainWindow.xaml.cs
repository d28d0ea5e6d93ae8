/*
 * Main shell window whose data context is the MainViewModel resolved from the composition
 * container. App calls CallOnLoaded when the stored licence version matches. Closing asks for
 * confirmation while a scan or discovery runs, and lets the hosted MainView wind down before
 * shutdown. The custom buttons and title border handle minimize, maximize, restore and dragging.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using APTAT.Common;
using FAT.Application.Models;
using FAT.Application.Views;

namespace FAT.Application
{
    using Application = System.Windows.Application;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private MainViewModel _model;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _model = CompositionHelper.Instance.Resolve<MainViewModel>();
            // Caps the height at that of a maximized window on the primary screen. SwitchState
            // refreshes the cap before each state change.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        public void CallOnLoaded()
        {
            _model.OnLoadedCommand.Execute(true);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            var mainView = MainFrame.Content as MainView;
            // Scan takes precedence in the title: with both flags set, the dialog says "Scan".
            if (mainView != null && (mainView.IsScanInProgress || mainView.IsDiscoveryInProgress))
            {
                var confirm = new ConfirmationWindow { Owner = Application.Current.MainWindow, Title = mainView.IsScanInProgress ? "Scan" : "Discovery" };
                var res = confirm.ShowDialog();

                if (res.HasValue && res.Value)
                {
                    // Shutdown is passed, not called, so MainView and its view model can finish
                    // first and run it when done.
                    mainView.OnAppClose(Application.Current.Shutdown);
                }
                else
                {
                    return;
                }
            }
            else if (mainView != null) mainView.OnAppClose(Application.Current.Shutdown);
            else Application.Current.Shutdown();
        }

        private void OnResizeClick(object sender, RoutedEventArgs e)
        {
            SwitchState(sender as Button);
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void SwitchState(Button sender)
        {
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // Only Normal and Maximized toggle; a minimized window is left unchanged. The button
            // style and tooltip switch to offer the opposite action.
            switch (WindowState)
            {
                case WindowState.Normal:
                    WindowState = WindowState.Maximized;
                    sender.Style = FindResource("RestoreWindowButton") as Style;
                    sender.ToolTip = "Restore";
                    break;

                case WindowState.Maximized:
                    WindowState = WindowState.Normal;
                    sender.Style = FindResource("MaximizeButton") as Style;
                    sender.ToolTip = "Maximize";
                    break;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (WindowState == WindowState.Maximized)
                return;

            DragMove();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles through the resize button so its style and tooltip stay in
            // step.
            if(e.ClickCount>1)
                SwitchState(resize);
        }
    }
}
