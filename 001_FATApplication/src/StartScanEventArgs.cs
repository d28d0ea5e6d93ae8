/*
 * Raised when the start-scan wizard finishes: whether the quick-scan path was taken.
 */
using System;

namespace FAT.Application
{
    public class StartScanEventArgs : EventArgs
    {
        public bool IsQuickScan { get; set; }
    }
}
