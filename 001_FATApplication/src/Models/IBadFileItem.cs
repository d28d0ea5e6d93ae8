/*
 * A scanned file with its cloud verdict (BadFileItem).
 */
using System;
using APTAT.Core.Descent.Apt;

namespace FAT.Application.Models
{
    public interface IBadFileItem
    {
        /// <summary>
        /// The three verdict flags are separate read-only members; nothing here ties them to Cloud
        /// or makes them exclusive, so each implementation sets that rule.
        /// </summary>
        bool IsUnknown { get; }

        bool IsMalware { get; }

        bool IsClean { get; }

        string Name { get; }

        string Path { get; }

        long Size { get; }

        string FileSizeFormatted { get; }

        /// <summary>
        /// Being a string, any ordering by this value compares text rather than the numeric Size.
        /// </summary>
        string SizeSorting { get; }

        string Attributes { get; }

        DateTime Created { get; }

        DateTime Modified { get; }

        DateTime Accessed { get; }

        string Sha1 { get; }

        string Signer { get; }

        string Description { get; }

        string Version { get; }

        string Copyright { get; }

        string Product { get; }

        CloudVerdict Cloud { get; }
    }
}
