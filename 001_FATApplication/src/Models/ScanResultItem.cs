/*
 * Summarises the scan of one target. It holds counts per verdict, the flagged files as
 * IBadFileItem entries, the scan stage, status text and a percentage. Modified is held as a
 * TimeSpan rather than a point in time.
 */
using System;

namespace FAT.Application.Models
{
    public class ScanResultItem : IScanResultItem
    {
        public Guid TargetUid { get; set; }

        public int TotalFilesCount { get; set; }

        public int UnknownFilesCount { get; set; }

        public IBadFileItem[] BadFiles { get; set; }

        public ScanStage ScanStage { get; set; }

        public TimeSpan Modified { get; set; }

        public String StatusMessage { get; set; }

        public int FailedToAnalyzeFilesCount { get; set; }

        public int NoVerdictFilesCount { get; set; }

        public int MalwareFilesCount { get; set; }

        public double Percentage { get; set; }

        public int CleanFilesCount { get; set; }
    }
}
