/*
 * Holds scan result models. Per-file results combine a cloud verdict with an optional Valkyrie
 * verdict into one UI verdict, and the base class's IsMalware, IsClean and IsUnknown flags are
 * derived from that verdict. Per-computer summaries carry counts, status and network identity. An
 * operation result pairs a scan operation with its computer results, and a comparer orders
 * computer results for display.
 */
using APTAT.Core.Descent.Apt;
using Valkyrie.WebApiProvider.Enums;
using System;
using System.Collections.Generic;

namespace FAT.Application.Models.Apt
{
    public class FatFileResult : BadFileItem, IFatFileResult
    {
        public ValkyrieVerdict? ValkyrieVerdictValue { get; set; }

        public float? MalwareProbabilityValue { get; set; }

        public string SkipReason { get; set; }

        public string OperationStatus { get; set; }

        public bool IsWhiteListed { get; set; }

        /// <summary>
        /// Cloud verdicts Malware and Clean take precedence; otherwise the Valkyrie verdict
        /// decides, with a missing Valkyrie value treated as Unknown. For example, Cloud Unknown
        /// with Valkyrie Pending gives InProgress, and Cloud Unknown with no Valkyrie value reaches
        /// the inner switch and also gives InProgress.
        /// </summary>
        public UiFinalVerdict FinalVerdict
        {
            get
            {
                ValkyrieVerdict valkyrieVerdict = ValkyrieVerdictValue ?? ValkyrieVerdict.Unknown;
                if (Cloud == CloudVerdict.Malware)
                    return UiFinalVerdict.Malware;
                if (Cloud == CloudVerdict.Clean)
                    return UiFinalVerdict.Clean;
                switch (valkyrieVerdict)
                {
                    case ValkyrieVerdict.NotAnalyzed:
                        return UiFinalVerdict.NotAnalyzed;
                    case ValkyrieVerdict.MaybeMalware:
                    case ValkyrieVerdict.Malware:
                        return UiFinalVerdict.Malware;
                    case ValkyrieVerdict.Pending:
                    case ValkyrieVerdict.SafeCloud:
                        return UiFinalVerdict.InProgress;
                    // Suspicious is the only case that returns Unknown, and so the only path that
                    // makes IsUnknown true.
                    case ValkyrieVerdict.Suspicious:
                        return UiFinalVerdict.Unknown;
                    case ValkyrieVerdict.Clean:
                        return UiFinalVerdict.Clean;
                    case ValkyrieVerdict.Unknown:
                    case ValkyrieVerdict.Unsupported:
                        switch (Cloud)
                        {
                            case CloudVerdict.Clean:
                                return UiFinalVerdict.Clean;
                            case CloudVerdict.Malware:
                                return UiFinalVerdict.Malware;
                            case CloudVerdict.Unknown:
                            case CloudVerdict.WhiteListedDiscoveredMalware:
                            case CloudVerdict.AdwarePotentiallyMalware:
                            case CloudVerdict.QzoneInternalMalware:
                                return UiFinalVerdict.InProgress;
                            // A cloud or Valkyrie value outside the listed cases throws
                            // ArgumentOutOfRangeException from this getter, and therefore from
                            // IsMalware, IsClean and IsUnknown as well.
                            default:
                                throw new ArgumentOutOfRangeException("CloudVerdict");
                        }
                    default:
                        throw new ArgumentOutOfRangeException("ValkyrieVerdict");
                }
            }
        }

        public override bool IsUnknown
        {
            get { return FinalVerdict == UiFinalVerdict.Unknown; }
        }

        public override bool IsMalware
        {
            get { return FinalVerdict == UiFinalVerdict.Malware; }
        }

        public override bool IsClean
        {
            get { return FinalVerdict == UiFinalVerdict.Clean; }
        }
    }

    /// <summary>
    /// Per-computer scan summary with file counts by verdict, scan stage and network identity;
    /// IsLocal, IsOnline and Name drive the display order.
    /// </summary>
    public class FatScanComputerResult : IFatScanComputerResult
    {
        public IFatFileResult[] BadFiles { get; set; }

        public int CleanFilesCount { get; set; }

        public int MalwareFilesCount { get; set; }

        public int InAnalysisFilesCount { get; set; }

        public ScanStage ScanStage { get; set; }

        public string StatusMessage { get; set; }

        public Guid TargetUid { get; set; }

        public int TotalFilesCount { get; set; }

        public int UnknownFilesCount { get; set; }
        public int NotAnalyzedFilesCount { get; set; }

        public string Name { get; set; }

        public string IpAddress { get; set; }

        public bool IsLocal { get; set; }
        public bool IsOnline { get; set; }
    }


    /// <summary>
    /// Pairs a scan operation with the per-computer results it produced, and both are fixed at
    /// construction.
    /// </summary>
    public class ScanOperationResult : IScanOperationResult
    {
        private IFatScanComputerResult[] _computerResults;
        private IScanOperation _scanOperation;

        public ScanOperationResult(IScanOperation scanOperation, IFatScanComputerResult[] computerResults)
        {
            _scanOperation = scanOperation;
            _computerResults = computerResults;
        }

        public IFatScanComputerResult[] ComputerResults
        {
            get { return _computerResults; }
        }

        public IScanOperation ScanOperation
        {
            get { return _scanOperation; }
        }
    }

    /// <summary>
    /// Orders local computers first, then online before offline within the same locality, then
    /// names starting with a digit before others, then names by string CompareTo. For example, a
    /// local offline computer sorts before a remote online one.
    /// </summary>
    public class ScanComputerResultComparer : IComparer<IFatScanComputerResult>
    {
        public int Compare(IFatScanComputerResult x, IFatScanComputerResult y)
        {
            if ((x.IsLocal && !y.IsLocal) || (x.IsLocal == y.IsLocal && x.IsOnline && !y.IsOnline))
                return -1;

            if ((!x.IsLocal && y.IsLocal) || (x.IsLocal == y.IsLocal && !x.IsOnline && y.IsOnline))
                return 1;

            // Name[0] throws for a null or empty name, so every compared result needs a non-empty
            // Name.
            if (char.IsDigit(x.Name[0]) && !(char.IsDigit(y.Name[0])))
                return -1;

            if (!(char.IsDigit(x.Name[0])) && char.IsDigit(y.Name[0]))
                return 1;

            return x.Name.CompareTo(y.Name);
        }

    }
}
