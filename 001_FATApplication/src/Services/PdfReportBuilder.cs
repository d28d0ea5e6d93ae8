/*
 * Writes the three reports of a scan as PDF with PdfPig: plain text lines in the standard Courier
 * fonts (no font files needed), wrapped at the page width, broken into A4 pages and numbered at
 * the foot of each page. Characters outside printable ASCII, which the standard fonts cannot
 * show, are written as '?'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using APTAT.Core.Reports;
using APTAT.DAL.Types;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace FAT.Application.Services
{
    public class PdfReportBuilder : IReportBuilder
    {
        /// <summary>
        /// These are A4 sizes in PDF points. A 50-point margin on every side leaves 495 points of
        /// text width and 742 points of height.
        /// </summary>
        private const double PageWidth = 595, PageHeight = 842, Margin = 50;
        /// <summary>
        /// Render draws any size above TextSize in bold, so title and heading lines come out bold
        /// and plain text lines regular.
        /// </summary>
        private const double TitleSize = 14, HeadingSize = 11, TextSize = 9;

        /// <summary>The verdicts in the order the reports list them, worst first.</summary>
        private static readonly UiFinalVerdict[] Verdicts =
        {
            UiFinalVerdict.Malware, UiFinalVerdict.Unknown, UiFinalVerdict.InProgress, UiFinalVerdict.NotAnalyzed, UiFinalVerdict.Clean
        };

        private readonly ReportKind _kind;
        /// <summary>
        /// Each pending line is held with its font size. Build replaces this list and the culture
        /// on every call, so one instance can make several reports in turn but not two at once.
        /// </summary>
        private List<Tuple<string, double>> _lines;
        private CultureInfo _culture;

        public PdfReportBuilder(ReportKind kind)
        {
            _kind = kind;
        }

        public string Title
        {
            get
            {
                switch (_kind)
                {
                    case ReportKind.ExecutiveWithValkyrie:
                        return "Executive Report";
                    case ReportKind.DetailedPerDeviceWithValkyrie:
                        return "Detailed Report Per Device";
                    case ReportKind.DetailedPerProgramWithValkyrie:
                        return "Detailed Report Per Program";
                    default:
                        // Build reads Title before writing anything, so an unknown kind throws
                        // before any line is added.
                        throw new ArgumentOutOfRangeException("ReportKind");
                }
            }
        }

        public byte[] Build(IScanOperationResult result, CultureInfo culture)
        {
            _culture = culture;
            _lines = new List<Tuple<string, double>>();
            var operation = result.ScanOperation;
            // A null list counts as no computers. The comparer's order is kept by every section
            // below.
            var computers = (result.ComputerResults ?? new IFatScanComputerResult[0])
                .OrderBy(c => c, new ScanComputerResultComparer()).ToList();

            Add(Title, TitleSize);
            Add("Scanned:  " + operation.DevicesSourceDescription, TextSize);
            Add("Started:  " + Date(operation.Started), TextSize);
            switch (_kind)
            {
                case ReportKind.ExecutiveWithValkyrie:
                    Executive(operation, computers);
                    break;
                case ReportKind.DetailedPerDeviceWithValkyrie:
                    PerDevice(computers);
                    break;
                // The per-program report lands here. An unknown kind never gets this far, because
                // Title has already thrown.
                default:
                    var programs = DistinctFiles(computers).ToList();
                    Heading("Programs: " + programs.Count);
                    programs.ForEach(WriteProgram);
                    break;
            }
            return Render();
        }

        private void Executive(IScanOperation operation, IList<IFatScanComputerResult> computers)
        {
            // Finished is nullable, so the difference is null while the scan is unfinished, and
            // the duration line then prints "-".
            var duration = operation.Finished - operation.Started;
            Add("Finished: " + (operation.Finished.HasValue ? Date(operation.Finished.Value) : "not finished"), TextSize);
            // Hours come from TotalHours, so they are not wrapped at a day: 26 hours 5 minutes 9
            // seconds prints "26:05:09".
            Add("Duration: " + (duration.HasValue ? $"{(int)duration.Value.TotalHours}:{duration.Value:mm\\:ss}" : "-"), TextSize);
            Add("Status:   " + operation.Status, TextSize);

            Heading("Computers: " + computers.Count);
            // Only stages that some computer is in get a line, ordered by the enum's value.
            foreach (var stage in computers.GroupBy(c => c.ScanStage).OrderBy(g => g.Key))
                Add($"  {stage.Key}: {stage.Count()}", TextSize);

            // This counts every file of every computer. A file found on three computers counts
            // three times here, but only once in the malware list below.
            var files = computers.SelectMany(Files).ToList();
            Heading("Files: " + files.Count);
            foreach (var verdict in Verdicts)
                Add($"  {verdict}: {files.Count(f => f.FinalVerdict == verdict)}", TextSize);

            // A group counts as malware by the verdict of its first entry only.
            var malware = DistinctFiles(computers).Where(g => g.First().Item2.FinalVerdict == UiFinalVerdict.Malware).ToList();
            Heading("Malware found: " + malware.Count);
            malware.ForEach(WriteProgram);
        }

        private void PerDevice(IEnumerable<IFatScanComputerResult> computers)
        {
            foreach (var computer in computers)
            {
                Heading(computer.Name + (string.IsNullOrEmpty(computer.IpAddress) ? "" : " (" + computer.IpAddress + ")") +
                        (computer.IsLocal ? " - this computer" : ""));
                Add("Status: " + computer.ScanStage +
                    (string.IsNullOrEmpty(computer.StatusMessage) ? "" : " - " + computer.StatusMessage), TextSize);
                var files = Files(computer);
                Add("Files:  " + files.Length, TextSize);
                foreach (var verdict in Verdicts)
                {
                    var ofVerdict = files.Where(f => f.FinalVerdict == verdict).ToList();
                    // Verdicts with no files get no line at all.
                    if (ofVerdict.Count == 0) continue;
                    Add($"  {verdict} ({ofVerdict.Count}):", TextSize);
                    foreach (var file in ofVerdict.OrderBy(f => f.Path, StringComparer.OrdinalIgnoreCase))
                        Add("    " + file.Name + "  " + file.Path, TextSize);
                }
            }
        }

        /// <summary>One distinct file: its verdict, hash and size, and where each computer holds it.</summary>
        private void WriteProgram(IGrouping<string, Tuple<IFatScanComputerResult, IFatFileResult>> program)
        {
            // Name, verdict, hash and size come from the group's first entry. The loop below still
            // lists every holder.
            var file = program.First().Item2;
            Add(string.Empty, TextSize);
            Add(file.Name + " - " + file.FinalVerdict, HeadingSize);
            Add("  SHA-1: " + file.Sha1 + "  Size: " + file.FileSizeFormatted, TextSize);
            foreach (var holder in program)
                Add("  " + holder.Item1.Name + ": " + holder.Item2.Path, TextSize);
        }

        /// <summary>
        /// The files of all computers grouped by SHA-1 (a file without one stays alone), worst
        /// verdict first, then by name.
        /// </summary>
        private static IEnumerable<IGrouping<string, Tuple<IFatScanComputerResult, IFatFileResult>>> DistinctFiles(
            IEnumerable<IFatScanComputerResult> computers)
        {
            // Files are grouped by SHA-1, ignoring case. A file without a hash is keyed by
            // computer name and path, such as "PC1|C:\a.exe", so it groups only with the same
            // entry. Array.IndexOf returns -1 for a verdict not in Verdicts, so such groups sort
            // ahead of Malware.
            return computers.SelectMany(c => Files(c).Select(f => Tuple.Create(c, f)))
                .GroupBy(t => string.IsNullOrEmpty(t.Item2.Sha1) ? t.Item1.Name + "|" + t.Item2.Path : t.Item2.Sha1,
                         StringComparer.OrdinalIgnoreCase)
                .OrderBy(g => Array.IndexOf(Verdicts, g.First().Item2.FinalVerdict))
                .ThenBy(g => g.First().Item2.Name, StringComparer.OrdinalIgnoreCase);
        }

        private static IFatFileResult[] Files(IFatScanComputerResult computer)
        {
            return computer.BadFiles ?? new IFatFileResult[0];
        }

        private string Date(DateTime date)
        {
            // "G" is the culture's general date and long time pattern, so the same scan prints
            // differently under different regional settings.
            return date.ToString("G", _culture);
        }

        private void Heading(string text)
        {
            // The blank line spaces the heading off. Render draws no text for it but still moves
            // down by its height.
            Add(string.Empty, TextSize);
            Add(text, HeadingSize);
        }

        /// <summary>
        /// Adds a line of the given size, cut into pieces that fit the page width (Courier is 0.6
        /// of the size wide per character); the pieces after the first are indented.
        /// </summary>
        private void Add(string text, double size)
        {
            // This is the number of characters per line. At size 9 it is 495 / 5.4 = 91.67, cut to
            // 91. At 11 it is 75, and at 14 it is 58.93, cut to 58.
            var width = (int)((PageWidth - 2 * Margin) / (0.6 * size));
            // Tabs, line breaks and all non-ASCII characters become '?', so "Café" prints "Caf?".
            text = new string((text ?? string.Empty).Select(c => c >= ' ' && c <= '~' ? c : '?').ToArray());
            // The continuation indent is the line's own leading spaces, capped at 6, plus 2. A
            // line starting with four spaces continues with six, and one starting with ten
            // continues with eight.
            var indent = new string(' ', Math.Min(text.Length - text.TrimStart().Length, 6) + 2);
            // Each piece after the first begins with the indent, so it carries width minus indent
            // new characters. The loop ends because the smallest width, 58, is larger than the
            // largest indent, 8.
            while (text.Length > width)
            {
                _lines.Add(Tuple.Create(text.Substring(0, width), size));
                text = indent + text.Substring(width);
            }
            _lines.Add(Tuple.Create(text, size));
        }

        private byte[] Render()
        {
            var pages = new List<List<Tuple<string, double>>> { new List<Tuple<string, double>>() };
            var y = PageHeight - Margin;
            foreach (var line in _lines)
            {
                // Each line takes 1.5 times its font size, which is 13.5 points for plain text.
                // Starting at 792, the 54th text line ends at 63, and a 55th would reach 49.5 and
                // go to a new page.
                var height = line.Item2 * 1.5;
                // One empty page exists from the start, so a report with no lines would still
                // render one page.
                if (y - height < Margin)
                {
                    pages.Add(new List<Tuple<string, double>>());
                    y = PageHeight - Margin;
                }
                pages[pages.Count - 1].Add(line);
                y -= height;
            }

            using (var builder = new PdfDocumentBuilder())
            {
                var regular = builder.AddStandard14Font(Standard14Font.Courier);
                var bold = builder.AddStandard14Font(Standard14Font.CourierBold);
                for (var i = 0; i < pages.Count; i++)
                {
                    var page = builder.AddPage(PageSize.A4);
                    // Drawing repeats the splitting pass's steps. Each line's baseline sits one
                    // line height below the previous one, so every line lands where the split
                    // planned it.
                    y = PageHeight - Margin;
                    foreach (var line in pages[i])
                    {
                        y -= line.Item2 * 1.5;
                        if (line.Item1.Length > 0)
                            page.AddText(line.Item1, line.Item2, new PdfPoint(Margin, y), line.Item2 > TextSize ? bold : regular);
                    }
                    // The footer sits 25 points above the bottom edge, inside the margin. The page
                    // total is known because all pages were split before any was drawn.
                    page.AddText($"Page {i + 1} of {pages.Count}", TextSize, new PdfPoint(Margin, Margin / 2), regular);
                }
                // Disposing the builder after Build is safe, because the returned bytes are
                // already complete.
                return builder.Build();
            }
        }
    }
}
