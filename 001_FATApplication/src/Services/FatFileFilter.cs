/*
 * The forensic tool's file rule: only files that can run or carry active content (programs,
 * libraries, drivers, scripts, installers, office documents and PDFs) are looked up, each full
 * path once, compared without regard to case as Windows paths are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APTAT.Core;

namespace FAT.Application.Services
{
    public class FatFileFilter : IDistinctFileHelper
    {
        private static readonly HashSet<string> Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".exe", ".dll", ".sys", ".drv", ".ocx", ".cpl", ".scr", ".com", ".pif", ".msi", ".jar",
            ".bat", ".cmd", ".ps1", ".vbs", ".vbe", ".js", ".jse", ".wsf", ".hta",
            ".doc", ".docx", ".docm", ".xls", ".xlsx", ".xlsm", ".ppt", ".pptx", ".pptm", ".rtf", ".pdf"
        };

        public IEnumerable<string> GetDistinctFiles(IEnumerable<string> filePaths)
        {
            return filePaths.Where(p => Extensions.Contains(Path.GetExtension(p)))
                .Select(Path.GetFullPath)
                .Distinct(StringComparer.OrdinalIgnoreCase);
        }
    }
}
