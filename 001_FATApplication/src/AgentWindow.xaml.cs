/*
 * Borderless dialog with only Back and X, both closing it with a false result; a left-button press
 * anywhere drags it.
 */
using System.Windows;
using System.Windows.Input;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for AgentWindow.xaml
    /// </summary>
    public partial class AgentWindow
    {
        public AgentWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            // Valid only when opened with ShowDialog; otherwise setting DialogResult throws.
            DialogResult = false;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
