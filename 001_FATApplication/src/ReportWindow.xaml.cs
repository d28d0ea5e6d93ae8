/*
 * Report window whose own buttons close it and switch it between normal and maximized, and which
 * is moved by dragging with the left mouse button. Header is a bindable title that defaults to
 * "Report Preview".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind to it; the Header CLR property only
        /// wraps GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", 
            typeof(string), 
            typeof(ReportWindow),
            new PropertyMetadata("Report Preview"));

        public ReportWindow()
        {
            InitializeComponent();
        }

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// The close window button handler.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The resize window button handler.
        /// </summary>
        private void OnResizeClick(object sender, RoutedEventArgs e) =>
            SwitchState(sender as  Button);

        /// <summary>
        /// Each click swaps the window state and restyles the button to offer the opposite action.
        /// From Normal it maximizes and shows the RestoreWindowButton style with tooltip "Restore".
        /// A minimized window matches neither case, so nothing changes.
        /// </summary>
        private void SwitchState(Button sender)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    {
                        WindowState = WindowState.Maximized;
                        sender.Style = FindResource("RestoreWindowButton") as Style;
                        sender.ToolTip = "Restore";
                    }
                    break;
                case WindowState.Maximized:
                    {
                        WindowState = WindowState.Normal;
                        sender.Style = FindResource("MaximizeButton") as Style;
                        sender.ToolTip = "Maximize";
                    }
                    break;
            }
        }

        /// <summary>
        /// The handler drag of the window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which this handler's event ensures.
            DragMove();
        }

    }
}
