/*
 * Shows report bytes from a view model in a Telerik PDF viewer and lets the user page, search,
 * save and print them. The view model comes from the composition container and is also the
 * DataContext. When it raises ReportOpened, the bytes are wrapped in a stream and given to the
 * viewer on the dispatcher. Save and print use the same bytes and the loaded document, then tell
 * the view model they finished. On unload, the view drops its commands, the page binding, its
 * subscription and the document source.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Microsoft.Win32;
using Telerik.Windows.Controls;

using FAT.Application.Models;
using APTAT.Common;


namespace FAT.Application
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : BaseView
    {
        private ReportViewModel _viewModel;

        public ReportView()
        {
            InitializeComponent();

            // One instance serves as both DataContext and the field the handlers read; the
            // subscription made here is removed in OnUnloaded.
            DataContext = _viewModel = CompositionHelper.Instance.Resolve<ReportViewModel>();
            _viewModel.ReportOpened += OnReportOpened;
            Unloaded += OnUnloaded;
            // With ReadOnDemand the viewer reads pages from the source as it needs them, not all
            // at once when the source is set.
            pdfViewer.DefaultFormatProviderSettings = Telerik.Windows.Documents.Fixed.FormatProviders.FormatProviderSettings.ReadOnDemand;
        }

        private void pdf_DocumentChanged(object sender, Telerik.Windows.Documents.Fixed.DocumentChangedEventArgs e)
        {
            // Each newly loaded document starts at the fixed 1.175 zoom, whatever scale the
            // previous one had.
            pdfViewer.ScaleFactor = 1.175;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            btnPrintPdfDocument.Command = null;
            btnPageDown.Command = null;
            btnPageUp.Command = null;

            BindingOperations.ClearBinding(tbCurrentPage, TextBox.TextProperty);

            // Removing the handler means the view model's event no longer holds a reference to
            // this view.
            _viewModel.ReportOpened -= OnReportOpened;
            pdfViewer.DocumentSource = null;
            DataContext = null;
        }

        private void OnReportOpened(object sender, EventArgs e)
        {
            // BeginInvoke queues the viewer update on the UI thread, so the event may be raised
            // from another thread. DocumentBytes is read when the queued action runs, not when the
            // event fires.
            Dispatcher.BeginInvoke(new Action( () =>
            {
                // Left open: the viewer still reads pages from the stream after the source is built.
                var stream = new MemoryStream(_viewModel.DocumentBytes);
                pdfViewer.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource(stream);
            }));
        }

        /// <summary>Handles user input in the page textbox.</summary>
        private void TbCurrentPageKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;

            if (e.Key == Key.Return)
            {
                // Return pushes the typed page number to the bound source at once, without waiting
                // for the binding's own update trigger.
                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>Handles user input in the find textbox.</summary>
        private void TbFindKeyDown(object sender, KeyEventArgs e)
        {
            // Search runs only on Return and only for three or more characters: "ab" is ignored,
            // while "abc" is passed to the viewer's find command. Null text counts as empty.
            if (e.Key == Key.Return && (search.Text ?? string.Empty).Length > 2)
            {
                pdfViewer.CommandDescriptors.FindCommandDescriptor.Command.Execute(search.Text);
            }
        }

        private void TbFindKeyUp(object sender, KeyEventArgs e)
        {
            // The clear button is shown only while the search box holds text, and it is rechecked
            // after every key release.
            if (string.IsNullOrEmpty(search.Text))
                clear.Visibility = Visibility.Hidden;
            else clear.Visibility = Visibility.Visible;
        }

        /// <summary>Saves the report to specified location.</summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            // The suggested name is only the last segment of the view model's FileName, so the
            // user picks the folder.
            var dialog = new SaveFileDialog {Filter = "PDF File|*.pdf", FileName = Path.GetFileName(_viewModel.FileName)};
            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // File.Create replaces any existing file at the chosen path. Both streams are
                // disposed before the view model is told the save completed.
                using (var dialogFile = File.Create(dialog.FileName))
                {
                    using (var memoryStream = new MemoryStream(_viewModel.DocumentBytes))
                    {
                        memoryStream.Seek(0L, SeekOrigin.Begin);
                        memoryStream.CopyTo(dialogFile);
                        dialogFile.Flush();
                    }
                }
                _viewModel.OnSaveReportCompleted();
            }
        }

        /// <summary>Prints the report to default or chosen printer.</summary>
        private void OnPrint(object sender, RoutedEventArgs e)
        {
            // Printing silently does nothing unless there are print settings and a loaded document
            // with pages.
            if (pdfViewer.Settings.PrintSettings != null &&
                pdfViewer.Document != null &&
                pdfViewer.Document.Pages != null)
            {
                // The page range runs from 1 to the page count, so a 12-page report allows pages
                // 1–12.
                var dialog = new PrintDialog
                {
                    UserPageRangeEnabled = true,
                    MinPage = 1,
                    MaxPage = (uint)pdfViewer.Document.Pages.Count
                };
                // With the default printer, the dialog is never shown and its untouched settings
                // go to Print. Otherwise, a cancel returns without printing or notifying the view
                // model.
                if (!pdfViewer.Settings.PrintSettings.UseDefaultPrinter)
                {
                    var result = dialog.ShowDialog();
                    if (!result.HasValue || !result.Value) return;
                }

                pdfViewer.Print(dialog, pdfViewer.Settings.PrintSettings);
                _viewModel.OnPrintReportCompleted();
            }
        }

        /// <summary>Clear find results.</summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting Text in code raises no KeyUp, so the clear button is hidden here directly.
            // Focus is queued back to the search box through the dispatcher.
            search.Text = null;
            search.Dispatcher.BeginInvoke(new Action( () => { search.Focus(); }));
            clear.Visibility = Visibility.Hidden;
        }
    }
}
