/*
 * Startup splash whose constructor sets a fixed product name and the executing assembly's version.
 */
using System.Reflection;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow
    {
        public SplashWindow()
        {
            InitializeComponent();
            txtProductName.Text = "Forensic Analysis Tool";
            txtProductVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
