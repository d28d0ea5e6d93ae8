/*
 * Rows of the two scan-result tree lists. A computer row carries its scan result and, in the
 * per-computer tree, its files; a file row carries one file result, every computer of the scan that
 * holds that file and, in the per-file tree, those computers as rows. Child rows are in Items.
 */
using System.Collections.Generic;
using System.Linq;
using FAT.Application.Models.Apt;

namespace FAT.Application.Models
{
    public class ThreatInfoComputerItem : IThreatInfoItem
    {
        public ThreatInfoComputerItem(IFatScanComputerResult computer, IEnumerable<IThreatInfoItem> files)
        {
            Computer = computer;
            Items = (files ?? Enumerable.Empty<IThreatInfoItem>()).ToList();
        }

        public bool IsComputer => true;

        public IFatScanComputerResult Computer { get; }

        public string Name => Computer.Name;

        public string IpAddress => Computer.IpAddress;

        /// <summary>
        /// The stages before the end of a computer's scan all show as in progress.
        /// </summary>
        public ScanStatus Status
        {
            get
            {
                switch (Computer.ScanStage)
                {
                    case ScanStage.Completed:
                        return new ScanStatus(ScanStatusEnum.Completed);
                    case ScanStage.Failed:
                        return new ScanStatus(ScanStatusEnum.Failed);
                    case ScanStage.Canceled:
                        return new ScanStatus(ScanStatusEnum.Canceled);
                    case ScanStage.Offline:
                        return new ScanStatus(ScanStatusEnum.Offline);
                    default:
                        return new ScanStatus(ScanStatusEnum.InProgress);
                }
            }
        }

        public IList<IThreatInfoItem> Items { get; }
    }

    public class ThreatInfoFileItem : IThreatInfoItem
    {
        public ThreatInfoFileItem(IFatFileResult file, IList<IFatScanComputerResult> computers, IEnumerable<IThreatInfoItem> items)
        {
            File = file;
            Computers = computers;
            Items = (items ?? Enumerable.Empty<IThreatInfoItem>()).ToList();
        }

        public bool IsComputer => false;

        public IFatFileResult File { get; }

        public string Name => File.Name;

        public string Path => File.Path;

        public UiFinalVerdict Verdict => File.FinalVerdict;

        /// <summary>
        /// Every computer of the scan holding this file, whichever tree the row is in.
        /// </summary>
        public IList<IFatScanComputerResult> Computers { get; }

        public int ComputersCount => Computers.Count;

        public IList<IThreatInfoItem> Items { get; }
    }
}
