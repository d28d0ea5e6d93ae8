/*
 * Hands out the builder of one report kind.
 */
using APTAT.DAL.Types;

namespace APTAT.Core.Reports
{
    public interface IReportBuilderFactory
    {
        IReportBuilder Create(ReportKind kind);
    }
}
