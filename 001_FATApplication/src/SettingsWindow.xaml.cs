using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FAT.Application.Models;

namespace FAT.Application
{
    /// <summary>
    /// The Options dialog on the shared MainViewModel. Its bindings update the view model only on
    /// OK, so Cancel leaves the ports and the proxy as they were.
    /// </summary>
    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        private IProxySettingsViewModel ProxySettings
        {
            get { return ((MainViewModel)DataContext).ProxySettings; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A PasswordBox cannot be bound.
            proxyPassword.Password = ProxySettings.Password;
        }

        /// <summary>
        /// Commits the values and applies the proxy; a proxy address that is no address keeps the
        /// dialog open with the error.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            foreach (var box in new[] { tcpPort, udpPort, proxyAddress, proxyPort, proxyUser })
                box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            useProxy.GetBindingExpression(ToggleButton.IsCheckedProperty).UpdateSource();
            ProxySettings.Password = proxyPassword.Password;
            try
            {
                ProxySettings.Apply();
            }
            catch (Exception ex)
            {
                new ErrorWindow { Text = { Text = ex.Message }, Owner = this }.ShowDialog();
                return;
            }
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
