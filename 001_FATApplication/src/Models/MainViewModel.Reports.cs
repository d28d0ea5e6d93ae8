/*
 * Reports part of the main view model: the report kind the Report menu chose, which the next
 * report window's ReportViewModel builds for the shown scan.
 */
using APTAT.DAL.Types;

namespace FAT.Application.Models
{
    public partial class MainViewModel
    {
        public ReportKind ReportKind { get; private set; }

        public void SetReportKind(ReportKind kind)
        {
            ReportKind = kind;
        }
    }
}
