/*
 * Enumerations of the application models.
 */
namespace FAT.Application.Models
{
    /// <summary>
    /// Which start-scan wizard is showing.
    /// </summary>
    public enum WizardStepEnum
    {
        None,
        Local,
        Workgroup,
        NetworkAddresses,
        Domain
    }

    /// <summary>
    /// Kind of a DirectoryItem node.
    /// </summary>
    public enum DirectoryItemType
    {
        Root,
        Workgroup,
        Domain,
        Computer
    }

    /// <summary>
    /// Stage of one computer's scan.
    /// </summary>
    public enum ScanStage
    {
        NotStarted,
        Scanning,
        LookingUp,
        Completed,
        Failed,
        Canceled,
        Offline
    }

    /// <summary>
    /// Status of a scan operation or of one computer in it.
    /// </summary>
    public enum ScanStatusEnum
    {
        InProgress,
        Completed,
        Failed,
        Canceled,
        Offline
    }
}
