/*
 * Borderless Yes/No dialog: Yes returns true and No false, while X closes it without setting a
 * result, so the caller never gets true from it; a left-button press anywhere drags it.
 */
using System.Windows;
using System.Windows.Input;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for ConfirmationWindow.xaml
    /// </summary>
    public partial class ConfirmationWindow
    {
        public ConfirmationWindow()
        {
            InitializeComponent();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void YesClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
