/*
 * The saved scan operations for the previous-scans view, newest first, the one selected in it, and
 * that scan's page on the Valkyrie service.
 */
using System.Collections.Generic;
using System.Linq;
using FAT.Application.Services;

namespace FAT.Application.Models
{
    public class PreviousScansViewModel : ViewModel
    {
        private readonly IDataService _dataService;
        private IList<IScanOperation> _scans = new List<IScanOperation>();
        private IScanOperation _selectedScan;

        public PreviousScansViewModel(IDataService dataService)
        {
            _dataService = dataService;
        }

        public IList<IScanOperation> Scans
        {
            get { return _scans; }
            private set
            {
                _scans = value;
                RaisePropertyChanged(@"Scans");
            }
        }

        public IScanOperation SelectedScan
        {
            get { return _selectedScan; }
            set
            {
                _selectedScan = value;
                RaisePropertyChanged(@"SelectedScan");
                RaisePropertyChanged(@"ValkyrieDetailsLink");
            }
        }

        public string ValkyrieDetailsLink => GetValkyrieDetailsLink(SelectedScan);

        /// <summary>
        /// Reads the saved operations again; the selection is kept when it is still among them.
        /// </summary>
        public void Reload()
        {
            Scans = _dataService.LoadScanOperationResults().Select(r => r.ScanOperation).ToList();
            SelectedScan = Scans.FirstOrDefault(s => s.OperationUid == SelectedScan?.OperationUid);
        }

        /// <summary>
        /// Null for no operation or one the service gave no scan id.
        /// </summary>
        public static string GetValkyrieDetailsLink(IScanOperation operation)
        {
            if (string.IsNullOrEmpty(operation?.AptScanId))
                return null;
            return Properties.Settings.Default.valkyrieBaseAddress + "apt_scan_details?apt_scan_id=" + operation.AptScanId;
        }
    }
}
