using System.Windows;
using System.Windows.Input;

namespace FAT.Application
{
    /// <summary>
    /// The windows that shows up error notifications.
    /// </summary>
    public partial class ErrorWindow
    {
        public ErrorWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The close window button handler.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The handler drag of the window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Setting DialogResult closes the window and makes ShowDialog return true. WPF throws if
        /// the window was not opened with ShowDialog.
        /// </summary>
        private void YesClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Closes the window so that ShowDialog returns false.
        /// </summary>
        private void NoClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
