using APTAT.DAL.Types;

namespace FAT.Application.Models
{
    public partial class MainViewModel
    {
        /// <summary>
        /// The report the next report window builds; the Report menu items set it before opening
        /// the window.
        /// </summary>
        public ReportKind ReportKind { get; private set; }

        public void SetReportKind(ReportKind kind)
        {
            ReportKind = kind;
        }
    }
}
