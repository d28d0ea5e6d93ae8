/*
 * One target's scan result (ScanResultItem), as GetModifiedResultsForOperationEventArgs carries it.
 * Nothing reads its members.
 */
namespace FAT.Application.Models
{
    public interface IScanResultItem
    {
    }
}
