/*
 * Stand-in for Telerik's RadPdfViewer and its document types. It does not render pages (no PDF
 * renderer is rebuilt) and Print does nothing; it keeps the document, reads its pages' text with
 * PdfPig, and offers the current page number and find.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Documents.Commands.Descriptors;
using Telerik.Windows.Documents.Fixed;
using Telerik.Windows.Documents.Fixed.FormatProviders;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.UI;

namespace Telerik.Windows.Controls
{
    public class RadPdfViewer : Control
    {
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register(
            "DocumentSource", typeof(PdfDocumentSource), typeof(RadPdfViewer),
            new PropertyMetadata(null, (d, e) => ((RadPdfViewer)d).OnDocumentSourceChanged((PdfDocumentSource)e.NewValue)));

        /// <summary>
        /// ScaleFactor is stored, but nothing in this stub reads it because no pages are drawn; in
        /// Telerik's viewer it sets the zoom of the shown pages.
        /// </summary>
        public static readonly DependencyProperty ScaleFactorProperty = DependencyProperty.Register(
            "ScaleFactor", typeof(double), typeof(RadPdfViewer), new PropertyMetadata(1d));

        public static readonly DependencyProperty CurrentPageNumberProperty = DependencyProperty.Register(
            "CurrentPageNumber", typeof(int), typeof(RadPdfViewer),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoercePageNumber));

        public RadPdfViewer()
        {
            Settings = new FixedDocumentViewerSettings();
            CommandDescriptors = new CommandDescriptors(
                new ViewerCommand(p => Document != null && !string.IsNullOrEmpty(p as string), p => Find((string)p)));
        }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public PdfDocumentSource DocumentSource
        {
            get { return (PdfDocumentSource)GetValue(DocumentSourceProperty); }
            set { SetValue(DocumentSourceProperty, value); }
        }

        public double ScaleFactor
        {
            get { return (double)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }

        /// <summary>1-based; 0 while there is no document.</summary>
        public int CurrentPageNumber
        {
            get { return (int)GetValue(CurrentPageNumberProperty); }
            set { SetValue(CurrentPageNumberProperty, value); }
        }

        /// <summary>
        /// Nothing in this stub reads this property: PdfDocumentSource always copies and parses the
        /// whole stream at once. In Telerik, the ReadOnDemand setting makes the document load its
        /// pages only as they are needed.
        /// </summary>
        public FormatProviderSettings DefaultFormatProviderSettings { get; set; }

        public RadFixedDocument Document { get; private set; }

        public CommandDescriptors CommandDescriptors { get; private set; }

        public FixedDocumentViewerSettings Settings { get; private set; }

        /// <summary>No-op: printing needs the page renderer this stand-in does not have.</summary>
        public void Print(PrintDialog printDialog, PrintSettings settings)
        {
        }

        private void OnDocumentSourceChanged(PdfDocumentSource source)
        {
            Document = source == null ? null : source.Document;
            GoToPage(1);
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs());
        }

        private void GoToPage(int number)
        {
            SetCurrentValue(CurrentPageNumberProperty, number);
        }

        private static object CoercePageNumber(DependencyObject d, object value)
        {
            var document = ((RadPdfViewer)d).Document;
            if (document == null || document.Pages.Count == 0) return 0;
            return Math.Max(1, Math.Min((int)value, document.Pages.Count));
        }

        /// <summary>Goes to the next page (after the current one, wrapping round) whose text holds the given text.</summary>
        private void Find(string text)
        {
            var pages = Document.Pages.ToList();
            for (int step = 1; step <= pages.Count; step++)
            {
                int index = (CurrentPageNumber - 1 + step) % pages.Count;
                if (pages[index].Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    GoToPage(index + 1);
                    return;
                }
            }
        }

        private sealed class ViewerCommand : ICommand
        {
            private readonly Func<object, bool> _canExecute;
            private readonly Action<object> _execute;

            public ViewerCommand(Func<object, bool> canExecute, Action<object> execute)
            {
                _canExecute = canExecute;
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return _canExecute(parameter);
            }

            public void Execute(object parameter)
            {
                if (CanExecute(parameter)) _execute(parameter);
            }
        }
    }
}

namespace Telerik.Windows.Documents.Fixed
{
    /// <summary>A PDF read from a stream (read whole, so the stream may be closed afterwards).</summary>
    public class PdfDocumentSource
    {
        /// <summary>
        /// The whole PDF is read and parsed synchronously in this constructor, so Document is set
        /// when it returns, unlike Telerik's PdfDocumentSource, which loads the document
        /// asynchronously and reports completion through its Loaded event.
        /// </summary>
        public PdfDocumentSource(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(bytes.ToArray()))
                Document = new RadFixedDocument(pdf.GetPages().Select(p => new RadFixedPage(p.Text)).ToList());
        }

        public RadFixedDocument Document { get; private set; }
    }

    public class DocumentChangedEventArgs : EventArgs { }
}

namespace Telerik.Windows.Documents.Fixed.FormatProviders
{
    public class FormatProviderSettings
    {
        public static readonly FormatProviderSettings ReadOnDemand = new FormatProviderSettings();

        private FormatProviderSettings() { }
    }
}

namespace Telerik.Windows.Documents.Fixed.Model
{
    public class RadFixedDocument
    {
        internal RadFixedDocument(IList<RadFixedPage> pages)
        {
            Pages = pages;
        }

        public ICollection<RadFixedPage> Pages { get; private set; }
    }

    public class RadFixedPage
    {
        internal RadFixedPage(string text)
        {
            Text = text;
        }

        internal string Text { get; private set; }
    }
}

namespace Telerik.Windows.Documents.Commands.Descriptors
{
    public class CommandDescriptors
    {
        internal CommandDescriptors(ICommand find)
        {
            FindCommandDescriptor = new CommandDescriptorBase(find);
        }

        public CommandDescriptorBase FindCommandDescriptor { get; private set; }
    }

    public class CommandDescriptorBase
    {
        internal CommandDescriptorBase(ICommand command)
        {
            Command = command;
        }

        public ICommand Command { get; private set; }
    }
}

namespace Telerik.Windows.Documents.UI
{
    public class FixedDocumentViewerSettings
    {
        public FixedDocumentViewerSettings()
        {
            PrintSettings = new PrintSettings();
        }

        public PrintSettings PrintSettings { get; set; }
    }

    public class PrintSettings
    {
        public bool UseDefaultPrinter { get; set; }
    }
}
