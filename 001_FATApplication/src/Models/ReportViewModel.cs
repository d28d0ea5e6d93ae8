/*
 * View model of the report view, one per view. When the view loads it builds the PDF of the main
 * view model's current scan for the report kind chosen in the Report menu, keeps the bytes and a
 * file name made of the report's title and the scan's start, and raises ReportOpened. The current
 * page stays between 1 and the report's page count.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using APTAT.Common;
using APTAT.Common.CompositionHelper;
using APTAT.Core.Reports;
using FAT.Application.Services;
using UglyToad.PdfPig;

namespace FAT.Application.Models
{
    [CreationPolicy(CreationPolicy.NonShared)]
    public class ReportViewModel : ViewModel
    {
        private readonly MainViewModel _mainViewModel;
        private readonly IReportBuilderFactory _reportBuilderFactory;
        private readonly ICultureInfoProvider _cultureInfoProvider;
        private int _currentPage;

        public ReportViewModel(MainViewModel mainViewModel, IReportBuilderFactory reportBuilderFactory, ICultureInfoProvider cultureInfoProvider)
        {
            _mainViewModel = mainViewModel;
            _reportBuilderFactory = reportBuilderFactory;
            _cultureInfoProvider = cultureInfoProvider;
            PageUpCommand = new DelegateCommand(o => CurrentPage--, o => CurrentPage > 1);
            PageDownCommand = new DelegateCommand(o => CurrentPage++, o => CurrentPage < PageCount);
        }

        /// <summary>Raised once the report's bytes are ready.</summary>
        public event EventHandler ReportOpened;

        public byte[] DocumentBytes { get; private set; }

        public string FileName { get; private set; }

        public int PageCount { get; private set; }

        /// <summary>
        /// A value outside the report's pages is set to the nearest page (0 while there is no
        /// report).
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = Math.Max(Math.Min(value, PageCount), Math.Min(1, PageCount));
                RaisePropertyChanged(@"CurrentPage");
                PageUpCommand.RaiseCanExecuteChanged();
                PageDownCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand PageUpCommand { get; private set; }

        public DelegateCommand PageDownCommand { get; private set; }

        /// <summary>Without a current scan there is nothing to report, and no report opens.</summary>
        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            var result = _mainViewModel.CurrentScanResult;
            if (result == null) return;

            var builder = _reportBuilderFactory.Create(_mainViewModel.ReportKind);
            DocumentBytes = builder.Build(result, _cultureInfoProvider.CurrentCulture);
            FileName = builder.Title.Replace(" ", string.Empty) + "_" +
                       result.ScanOperation.Started.ToString("yyyy-MM-dd_HHmm", CultureInfo.InvariantCulture) + ".pdf";
            using (var document = PdfDocument.Open(DocumentBytes))
            {
                PageCount = document.NumberOfPages;
            }
            RaisePropertyChanged(@"PageCount");
            CurrentPage = 1;
            ReportOpened?.Invoke(this, EventArgs.Empty);
        }

        public void OnSaveReportCompleted()
        {
            LogHelper.Trace(TraceEventType.Information, "Report saved: " + FileName);
        }

        public void OnPrintReportCompleted()
        {
            LogHelper.Trace(TraceEventType.Information, "Report printed: " + FileName);
        }
    }
}
