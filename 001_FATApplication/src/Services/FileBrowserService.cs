using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FAT.Application.Models;

namespace FAT.Application.Services
{
    /// <summary>
    /// Reads the drives that are ready (fixed, removable or network) and the sub-folders of a
    /// folder, sorted by name. A folder that cannot be read has no sub-folders.
    /// </summary>
    public class FileBrowserService : IFileBrowserService
    {
        public IList<FolderItem> GetDrives()
        {
            return DriveInfo.GetDrives()
                .Where(d => (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable || d.DriveType == DriveType.Network) && d.IsReady)
                .Select(d => new FolderItem(d.RootDirectory.FullName, d.Name))
                .ToList();
        }

        public IList<FolderItem> GetFolders(string path)
        {
            try
            {
                return new DirectoryInfo(path).GetDirectories()
                    .OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(d => new FolderItem(d.FullName, d.Name))
                    .ToList();
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException || e is System.Security.SecurityException)
            {
                return new List<FolderItem>();
            }
        }
    }
}
