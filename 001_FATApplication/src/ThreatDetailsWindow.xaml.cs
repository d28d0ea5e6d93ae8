/*
 * Dialog around the threat details view; both the view's Back and the close button end the dialog
 * with DialogResult true, and a left press anywhere drags the window.
 */
using System.Windows;
using System.Windows.Input;

namespace FAT.Application
{
    public partial class ThreatDetailsWindow : Window
    {
        #region Constructors & Destructors

        public ThreatDetailsWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers
        private void OnBackClick(object sender, System.EventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Closing reports true as well, so callers cannot tell it apart from Back by the result.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.DataContext = false;
            this.DialogResult = true;
        }

        #endregion
    }
}
