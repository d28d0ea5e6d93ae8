/*
 * Reports one computer's scan progress: its stage, status text, file counts by verdict and a
 * percentage. LookupInProgress is derived as FailedToAnalyze plus NoVerdict counts; for example, 3
 * and 5 give 8.
 */
using System;

namespace FAT.Application.Models
{
    public class ScanProgressItem : DomainObject
    {
        public Guid ComputerGuid { get; set; }

        public ScanStage ScanStage { get; set; }

        public String StatusMessage { get; set; }

        public int TotalFilesCount { get; set; }

        public int UnknownFilesCount { get; set; }

        public int MalwareFilesCount { get; set; }

        public Guid OperationUid { get; set; }

        public int FailedToAnalyzeFilesCount { get; set; }

	    public int LookupInProgress => FailedToAnalyzeFilesCount + NoVerdictFilesCount;

        public int NoVerdictFilesCount { get; set; }

        public double ProgressPercentage { get; set; }
    }
}
