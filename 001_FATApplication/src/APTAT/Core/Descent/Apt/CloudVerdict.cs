/*
 * A file's cloud (FLS) verdict. Unknown is the default, so a file nobody looked up yet counts as
 * in progress in FatFileResult.FinalVerdict.
 */
namespace APTAT.Core.Descent.Apt
{
    public enum CloudVerdict
    {
        Unknown = 0,
        Clean,
        Malware,
        Bad,
        NoVerdict,
        FailedToAnalyze,
        WhiteListedDiscoveredMalware,
        AdwarePotentiallyMalware,
        QzoneInternalMalware
    }
}
