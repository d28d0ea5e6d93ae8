/*
 * Interfaces and the combined verdict of the FAT scan results (FatFileResult.cs).
 */
using System;
using Valkyrie.WebApiProvider.Enums;

namespace FAT.Application.Models.Apt
{
    /// <summary>
    /// The verdict shown for a file, from its cloud and Valkyrie verdicts.
    /// </summary>
    public enum UiFinalVerdict
    {
        Unknown,
        Clean,
        Malware,
        NotAnalyzed,
        InProgress
    }

    /// <summary>
    /// A scanned file with its Valkyrie lookup.
    /// </summary>
    public interface IFatFileResult : IBadFileItem
    {
        ValkyrieVerdict? ValkyrieVerdictValue { get; }

        float? MalwareProbabilityValue { get; }

        string SkipReason { get; }

        string OperationStatus { get; }

        bool IsWhiteListed { get; }

        UiFinalVerdict FinalVerdict { get; }
    }

    /// <summary>
    /// One computer of a scan: its state and every file scanned on it.
    /// </summary>
    public interface IFatScanComputerResult
    {
        string Name { get; }

        string IpAddress { get; }

        bool IsLocal { get; }

        bool IsOnline { get; }

        Guid TargetUid { get; }

        ScanStage ScanStage { get; }

        string StatusMessage { get; }

        IFatFileResult[] BadFiles { get; }

        int TotalFilesCount { get; }

        int CleanFilesCount { get; }

        int MalwareFilesCount { get; }

        int InAnalysisFilesCount { get; }

        int UnknownFilesCount { get; }

        int NotAnalyzedFilesCount { get; }
    }

    /// <summary>
    /// A scan operation with the results of its computers.
    /// </summary>
    public interface IScanOperationResult
    {
        IFatScanComputerResult[] ComputerResults { get; }

        IScanOperation ScanOperation { get; }
    }
}
