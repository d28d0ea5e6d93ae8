using System.Collections.Generic;
using FAT.Application.Models;

namespace FAT.Application.Services
{
    /// <summary>
    /// The local folder tree for a custom scan: first the drives, then the sub-folders of a folder.
    /// </summary>
    public interface IFileBrowserService
    {
        IList<FolderItem> GetDrives();

        IList<FolderItem> GetFolders(string path);
    }
}
