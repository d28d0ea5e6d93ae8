/*
 * One scan operation: its apt scan id from the service, when it ran, where its targets came from,
 * how it ended and the file counts over all its computers. Saved with its results as JSON.
 */
using System;

namespace FAT.Application.Models
{
    public interface IScanOperation
    {
        Guid OperationUid { get; }
        string AptScanId { get; }
        DateTime Started { get; }
        DateTime? Finished { get; }
        string DevicesSourceDescription { get; }
        bool IsQuickScan { get; }
        ScanStatusEnum Status { get; }
        int ComputersCount { get; }
        int TotalFilesCount { get; }
        int MalwareFilesCount { get; }
        int CleanFilesCount { get; }
        int UnknownFilesCount { get; }
    }

    public class ScanOperation : IScanOperation
    {
        public Guid OperationUid { get; set; }
        public string AptScanId { get; set; }
        public DateTime Started { get; set; }
        public DateTime? Finished { get; set; }
        public string DevicesSourceDescription { get; set; }
        public bool IsQuickScan { get; set; }
        public ScanStatusEnum Status { get; set; }
        public int ComputersCount { get; set; }
        public int TotalFilesCount { get; set; }
        public int MalwareFilesCount { get; set; }
        public int CleanFilesCount { get; set; }
        public int UnknownFilesCount { get; set; }
    }
}
