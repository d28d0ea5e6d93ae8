/*
 * Short licence prompt. On load it creates the full-text EULA window and fills it with EULA.pdf
 * from the RunOnThread callback. Yes accepts, No shuts the application down, and the link closes
 * this prompt and shows the full window modally instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Telerik.Windows.Documents.Fixed;
using FAT.Application.Attributes;
using FAT.Application.Helpers;

namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for EULAWindow.xaml
    /// </summary>
    public partial class EULAWindow
    {
        /// <summary>
        /// Created in the Loaded handler, so the link handler relies on Loaded having run first.
        /// </summary>
        private EULAFullWindow _full;

        public EULAWindow()
        {
            InitializeComponent();
            this.DataContext = System.Windows.Application.Current.MainWindow.DataContext;
        }

        private void EULAView_Loaded(object sender, RoutedEventArgs e)
        {
            _full = new EULAFullWindow
            {
                Owner = Owner,
            };
            ThreadHelper.Instance.RunOnThread(() =>
            {
                // Runs inside the RunOnThread callback; the control assignment below is sent to
                // the full window's dispatcher because its PDF control belongs to that thread.
                var res = System.Windows.Application.GetResourceStream(new Uri("EULA.pdf", UriKind.Relative));
                if (res != null)
                    _full.Dispatcher.BeginInvoke((Action) delegate()
                    {
                        // Left open: the document source still reads the stream while it loads.
                        var stream = res.Stream;
                        // create a PDF document source from it
                        _full.pdf.DocumentSource = new PdfDocumentSource(stream);
                    });
            });
            
            Activate();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void YesClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Accept(Owner as MainWindow);
        }

        /// <summary>
        /// Stores the accepted version where App reads it, so the prompt returns only for a new
        /// licence version, then loads the main window as an unchanged version would. A refused
        /// registry write (no administrator rights) still reaches the unhandled-exception log,
        /// but only after the main window has loaded.
        /// </summary>
        private static void Accept(MainWindow mainWindow)
        {
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\PELREVO\FAT"))
                    key.SetValue("EULAVersion", typeof(EULAVersionAttribute).Assembly.GetEULAVersionAttribute());
            }
            finally
            {
                mainWindow?.CallOnLoaded();
            }
        }


        private void NoClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            System.Windows.Application.Current.Shutdown();
        }

        private void Hyperlink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Queued rather than called directly, so Close below runs first: this prompt closes
            // without a DialogResult, and the full window appears after the handler returns. Its
            // Yes accepts as this prompt's Yes does.
            var owner = Owner as MainWindow;
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (_full.ShowDialog() == true)
                    Accept(owner);
            }));
            Close();               
            
        }
    }
}
