namespace Valkyrie.WebApiProvider.Enums
{
    /// <summary>
    /// The service's verdict on one file, sent as a number. Unknown is 0, so a missing verdict
    /// reads as Unknown.
    /// </summary>
    public enum ValkyrieVerdict
    {
        Unknown = 0,
        Clean = 1,
        Malware = 2,
        Suspicious = 3,
        MaybeMalware = 4,
        Pending = 5,
        SafeCloud = 6,
        NotAnalyzed = 7,
        Unsupported = 8
    }
}
