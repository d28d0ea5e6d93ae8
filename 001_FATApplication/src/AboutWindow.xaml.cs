/*
 * Borderless modal About box showing the product name and executing assembly version. A
 * left-button press anywhere drags it, and both Back and X close it with a false result.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            txtProductName.Text = "Forensic Analysis Tool";
            txtProductVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; it works only when the window was opened
            // with ShowDialog.
            DialogResult = false;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
