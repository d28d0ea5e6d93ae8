/*
 * Modal full-text licence dialog: EULAWindow loads the EULA PDF into it and shows it, Yes accepts,
 * and No shuts the application down.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Documents.Fixed;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for EULAFullWindow.xaml
    /// </summary>
    public partial class EULAFullWindow
    {
        public EULAFullWindow()
        {
            InitializeComponent();
            // Application.Current.MainWindow must already exist, or this line throws.
            this.DataContext = System.Windows.Application.Current.MainWindow.DataContext;
        }

        private void pdf_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Set again for each new document, so every document opens at the same fixed zoom.
            pdf.ScaleFactor = 1.19;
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
            System.Windows.Application.Current.Shutdown();
        }
    }
}
