/*
 * Builds the PDF document of one report kind for a scan; dates are written in the given culture.
 */
using System.Globalization;
using FAT.Application.Models.Apt;

namespace APTAT.Core.Reports
{
    public interface IReportBuilder
    {
        /// <summary>The report's title, as its first line shows it.</summary>
        string Title { get; }

        byte[] Build(IScanOperationResult result, CultureInfo culture);
    }
}
