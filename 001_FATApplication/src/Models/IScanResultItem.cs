/*
 * One target's scan result as the scan reports it (ScanResultItem).
 */
using System;

namespace FAT.Application.Models
{
    public interface IScanResultItem
    {
        Guid TargetUid { get; }

        ScanStage ScanStage { get; }

        string StatusMessage { get; }

        IBadFileItem[] BadFiles { get; }

        int TotalFilesCount { get; }

        int CleanFilesCount { get; }

        int MalwareFilesCount { get; }

        int UnknownFilesCount { get; }

        double Percentage { get; }
    }
}
