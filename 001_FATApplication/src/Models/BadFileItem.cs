/*
 * Holds a scanned file's metadata along with its cloud verdict, and works out from that verdict
 * whether the file counts as unknown, malware or clean. Size feeds two derived strings, a display
 * text and a sort key. Both are built by dividing by 1024 until the value is under 1024 or the
 * largest unit is reached.
 */
using APTAT.Core.Descent.Apt;

namespace FAT.Application.Models
{
    public class BadFileItem : IBadFileItem
    {
        public virtual bool IsUnknown => (Cloud == CloudVerdict.NoVerdict || Cloud == CloudVerdict.FailedToAnalyze);

        public virtual bool IsMalware => (Cloud == CloudVerdict.Bad);

        public virtual bool IsClean => (Cloud == CloudVerdict.Clean);

        public string Name { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public string FileSizeFormatted => SizeToString(Size);

        public string SizeSorting => SizeToSorting(Size);

        public string Attributes { get; set; }

        public System.DateTime Created { get; set; }

        public System.DateTime Modified { get; set; }

        public System.DateTime Accessed { get; set; }

        public string Sha1 { get; set; }

        public string Signer { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public string Copyright { get; set; }

        public string Product { get; set; }

        public CloudVerdict Cloud { get; set; }

        /// <summary>
        /// The leading letter ranks the unit, so sorting the text follows magnitude. For example,
        /// 1536 bytes gives order 1 and len 1, so the key is "B0.001".
        /// </summary>
        private static string SizeToSorting(long len)
        {
            string[] sizes = { "A", "B", "C", "D" };
            int order = 0;
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len /= 1024;
            }

            return $"{sizes[order]}{len / 1000.0:0.000}";
        }
        /// <summary>
        /// Integer division drops the remainder at each step, so 1536 bytes shows as "1 KB" rather
        /// than 1.5.
        /// </summary>
        private static string SizeToString(long len)
        {
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len /= 1024;
            }

            return $"{len:0.##} {sizes[order]}";
        }

    }
}
