/*
 * A row of the scan-result tree lists: a computer or a file finding.
 */
namespace FAT.Application.Models
{
    public interface IThreatInfoItem
    {
        bool IsComputer { get; }
    }
}
