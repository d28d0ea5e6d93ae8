/*
 * Results part of the main view model: the shown scan result as two trees of rows (computers with
 * their files, and files with the computers holding them), the rows selected in the tree lists, the
 * details command that needs exactly one selected file, and opening a saved scan in their place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using FAT.Application.Models.Apt;

namespace FAT.Application.Models
{
    public partial class MainViewModel
    {
        private ObservableCollection<IThreatInfoItem> _selectedItems;
        private DelegateCommand _selectCommand;

        public PreviousScansViewModel PreviousScansViewModel { get; private set; }

        public ScanOperationResult CurrentScanResult { get; private set; }

        public bool CurrentScanAvailable => CurrentScanResult != null;

        /// <summary>
        /// The service's page of the shown scan; null while none is shown.
        /// </summary>
        public string ValkyrieDetailsLink => PreviousScansViewModel.GetValkyrieDetailsLink(CurrentScanResult?.ScanOperation);

        /// <summary>
        /// Computer rows, local and online ones first, each holding its file rows.
        /// </summary>
        public IList<IThreatInfoItem> ComputerItems { get; private set; } = new List<IThreatInfoItem>();

        /// <summary>
        /// One row per distinct file (by SHA-1, by path when it has none), each holding the rows of
        /// the computers that have it.
        /// </summary>
        public IList<IThreatInfoItem> FileItems { get; private set; } = new List<IThreatInfoItem>();

        /// <summary>
        /// The only selected row when it is a file; null otherwise.
        /// </summary>
        public ThreatInfoFileItem SelectedThreat { get; private set; }

        /// <summary>
        /// The views add and remove rows here and assign the collection again after each change.
        /// </summary>
        public ObservableCollection<IThreatInfoItem> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                if (_selectedItems != value)
                {
                    if (_selectedItems != null)
                        _selectedItems.CollectionChanged -= OnSelectedItemsChanged;
                    _selectedItems = value;
                    if (_selectedItems != null)
                        _selectedItems.CollectionChanged += OnSelectedItemsChanged;
                }
                RaisePropertyChanged(@"SelectedItems");
                UpdateSelectedThreat();
            }
        }

        /// <summary>
        /// The views open the details window from the menu item's Click and from a double click;
        /// the command enables the Details item only while one file is selected.
        /// </summary>
        public ICommand SelectCommand => _selectCommand;

        /// <summary>
        /// Parameter: the IScanOperation whose saved result replaces the shown one. The Details menu
        /// item also runs it without a parameter after its Click handler did; that does nothing.
        /// </summary>
        public ICommand OpenPreviousScanDetailsCommand { get; private set; }

        private void InitResults()
        {
            _selectCommand = new DelegateCommand(o => { }, o => SelectedThreat != null);
            OpenPreviousScanDetailsCommand = new DelegateCommand(InvokeOpenPreviousScanDetails);
            SelectedItems = new ObservableCollection<IThreatInfoItem>();
        }

        public void ShowScanResult(ScanOperationResult result)
        {
            CurrentScanResult = result;
            var computers = (result?.ComputerResults ?? new IFatScanComputerResult[0])
                .OrderBy(c => c, new ScanComputerResultComparer()).ToList();
            var groups = computers
                .SelectMany(c => (c.BadFiles ?? new IFatFileResult[0]).Select(f => new { Computer = c, File = f }))
                .GroupBy(o => string.IsNullOrEmpty(o.File.Sha1) ? o.File.Path : o.File.Sha1, StringComparer.OrdinalIgnoreCase)
                .ToList();
            var holders = new Dictionary<IFatFileResult, IList<IFatScanComputerResult>>();
            foreach (var group in groups)
            {
                IList<IFatScanComputerResult> groupComputers = group.Select(o => o.Computer).Distinct().ToList();
                foreach (var occurrence in group)
                    holders[occurrence.File] = groupComputers;
            }

            ComputerItems = computers.Select(c => (IThreatInfoItem)new ThreatInfoComputerItem(c,
                (c.BadFiles ?? new IFatFileResult[0]).Select(f => new ThreatInfoFileItem(f, holders[f], null)))).ToList();
            FileItems = groups.Select(g => g.First().File).Select(f => (IThreatInfoItem)new ThreatInfoFileItem(f, holders[f],
                holders[f].Select(c => new ThreatInfoComputerItem(c, null)))).ToList();
            // The rows of the previous result are gone from the lists.
            SelectedItems = new ObservableCollection<IThreatInfoItem>();

            RaisePropertyChanged(@"CurrentScanResult");
            RaisePropertyChanged(@"CurrentScanAvailable");
            _submitEmailCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(@"ValkyrieDetailsLink");
            RaisePropertyChanged(@"ComputerItems");
            RaisePropertyChanged(@"FileItems");
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSelectedThreat();
        }

        private void UpdateSelectedThreat()
        {
            var threat = _selectedItems != null && _selectedItems.Count == 1 ? _selectedItems[0] as ThreatInfoFileItem : null;
            if (threat == SelectedThreat)
                return;
            SelectedThreat = threat;
            RaisePropertyChanged(@"SelectedThreat");
            _selectCommand.RaiseCanExecuteChanged();
        }

        private void InvokeOpenPreviousScanDetails(object arg)
        {
            var operation = arg as IScanOperation;
            if (operation == null)
                return;
            var result = _dataService.LoadScanOperationResults()
                .FirstOrDefault(r => r.ScanOperation.OperationUid == operation.OperationUid);
            if (result != null)
                ShowScanResult(result);
        }
    }
}
