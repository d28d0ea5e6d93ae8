/*
 * The threat details of the file selected in the result views when the details view was made:
 * the file result (names, dates, hash, signer, version, verdict and lookup data) and the names of
 * the computers of the scan that hold it. A new instance serves each details view.
 */
using System.Collections.Generic;
using System.Linq;
using APTAT.Common.CompositionHelper;
using FAT.Application.Models.Apt;

namespace FAT.Application.Models
{
    [CreationPolicy(CreationPolicy.NonShared)]
    public class ThreatDetailsViewModel : ViewModel
    {
        public ThreatDetailsViewModel(MainViewModel mainViewModel)
        {
            var threat = mainViewModel.SelectedThreat;
            File = threat?.File;
            Computers = threat?.Computers.Select(c => c.Name).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Null when no single file was selected.
        /// </summary>
        public IFatFileResult File { get; }

        public IList<string> Computers { get; }
    }
}
