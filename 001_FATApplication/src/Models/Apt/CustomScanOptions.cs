/*
 * Immutable pairing of the folders chosen for a custom scan with whether critical areas are
 * scanned as well.
 */
namespace FAT.Application.Models.Apt
{
    public class CustomScanOptions
    {
        public CustomScanOptions(FolderItem[] folderItems, bool scanCriticalAreas)
        {
            FolderItems = folderItems;
            ScanCriticalAreas = scanCriticalAreas;
        }

        public FolderItem[] FolderItems { get; }
        public bool ScanCriticalAreas { get; }
    }
}
