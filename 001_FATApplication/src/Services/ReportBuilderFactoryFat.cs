/*
 * The FAT's report builders: one PdfReportBuilder set to the kind asked for.
 */
using APTAT.Core.Reports;
using APTAT.DAL.Types;

namespace FAT.Application.Services
{
    public class ReportBuilderFactoryFat : IReportBuilderFactory
    {
        public IReportBuilder Create(ReportKind kind)
        {
            return new PdfReportBuilder(kind);
        }
    }
}
