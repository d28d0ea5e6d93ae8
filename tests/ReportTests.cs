/*
 * Reports: the three PDF reports of one scan, built as the report view builds them (ReportViewModel
 * resolved from the composed program over the shared MainViewModel) and read back with PdfPig.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using APTAT.DAL.Types;
using FAT.Application;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using UglyToad.PdfPig;
using Valkyrie.WebApiProvider.Enums;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Builds each kind of PDF report from one fixed two-computer scan and reads the bytes back
    /// with PdfPig to check the printed text in order. Load composes the whole program, hands the
    /// scan to the MainViewModel and picks the report kind before it resolves a new ReportViewModel
    /// and runs its view-loaded command, which builds the document. That order matters because the
    /// report model works from what the main model holds at that moment. Pages checks the model's
    /// PageCount against the parsed document, and AssertInOrder matches the expected fragments
    /// front to back. The paging test uses the same path, with many extra files added to force
    /// several pages.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// A fixed start makes file names and printed times predictable; the scan finishes 95
        /// seconds later, which the executive report prints as a duration of 0:01:35.
        /// </summary>
        private static readonly DateTime Started = new DateTime(2026, 12, 18, 10, 15, 30);

        /// <summary>
        /// Every file has size 2048, so only name, path, SHA-1 and verdict differ; the per-program
        /// case expects the two AA11 entries to appear under one heading.
        /// </summary>
        private static FatFileResult File(string name, string path, string sha1, ValkyrieVerdict verdict)
        {
            return new FatFileResult { Name = name, Path = path, Sha1 = sha1, Size = 2048, ValkyrieVerdictValue = verdict };
        }

        /// <summary>
        /// Both computers hold the same malware file; PC-TWO failed and also holds an unknown file
        /// and a clean one whose name the standard fonts cannot show.
        /// </summary>
        private static ScanOperationResult Scan(int moreCleanFiles = 0)
        {
            // PC-ONE lists its clean file before its malware, so the Malware-before-Clean order in
            // the per-device report comes from the report itself and not from the input.
            var one = new FatScanComputerResult
            {
                Name = "PC-ONE", IpAddress = "127.0.0.1", IsLocal = true, IsOnline = true, ScanStage = ScanStage.Completed,
                BadFiles = new IFatFileResult[]
                {
                    File("notes.txt", @"C:\tmp\notes.txt", "BB22", ValkyrieVerdict.Clean),
                    File("evil.exe", @"C:\tmp\evil.exe", "AA11", ValkyrieVerdict.Malware)
                }
            };
            // PC-TWO's StatusMessage is appended to its failed status in the per-device report;
            // moreCleanFiles appends clean DLLs named f000, f001 and so on, which only lengthen
            // PC-TWO's list.
            var two = new FatScanComputerResult
            {
                Name = "PC-TWO", IsOnline = true, ScanStage = ScanStage.Failed, StatusMessage = "agent lost",
                BadFiles = new IFatFileResult[]
                {
                    File("evil.exe", @"D:\x\evil.exe", "AA11", ValkyrieVerdict.Malware),
                    File("odd.bin", @"D:\x\odd.bin", "CC33", ValkyrieVerdict.Suspicious),
                    File("r\u00e9sum\u00e9.doc", @"D:\x\r\u00e9sum\u00e9.doc", "DD44", ValkyrieVerdict.Clean)
                }.Concat(Enumerable.Range(0, moreCleanFiles)
                    .Select(i => File($"f{i:000}.dll", $@"D:\lib\f{i:000}.dll", "E" + i, ValkyrieVerdict.Clean))).ToArray()
            };
            // DevicesSourceDescription is printed in the executive header, and Finished is Started
            // plus 95 seconds.
            var operation = new ScanOperation
            {
                Started = Started, Finished = Started.AddSeconds(95), DevicesSourceDescription = "Workgroup OFFICE",
                Status = ScanStatusEnum.Completed, ComputersCount = 2
            };
            // The computers are passed with PC-TWO first, yet every expected text lists PC-ONE
            // first, so the reports put computers in order themselves.
            return new ScanOperationResult(operation, new IFatScanComputerResult[] { two, one });
        }

        /// <summary>Composes the program, shows the scan (if any), picks the kind and loads a report view's model.</summary>
        private static ReportViewModel Load(ReportKind kind, ScanOperationResult scan, Action opened = null)
        {
            var composition = new CompositionHelper();
            composition.RegisterModules(new[]
            {
                typeof(APTAT.Common.DependencyLocator), typeof(APTAT.DeploymentCore.DependencyLocator),
                typeof(APTAT.DAL.DependencyLocator.DependencyLocator), typeof(APTAT.Core.DependencyLocator.DependencyLocator),
                typeof(DependencyLocator)
            });
            composition.Verify();
            // The scan and the report kind must be set on this MainViewModel before the
            // ReportViewModel is resolved and loaded, because the report reads them during
            // loading.
            var main = composition.Resolve<MainViewModel>();
            if (scan != null) main.ShowScanResult(scan);
            main.SetReportKind(kind);
            var report = composition.Resolve<ReportViewModel>();
            // Two resolves give two different report models, so each view gets a model of its own.
            Assert.NotSame(report, composition.Resolve<ReportViewModel>());
            // The handler is attached before ViewLoadedCommand runs because the report opens
            // during loading; the tests expect exactly one ReportOpened with a scan and none
            // without one.
            report.ReportOpened += (s, e) => opened?.Invoke();
            // DocumentBytes and PageCount are read right after this call with no wait, so the
            // document is built inside the command.
            report.ViewLoadedCommand.Execute(null);
            return report;
        }

        /// <summary>
        /// Parses DocumentBytes with PdfPig and returns the text of each page, after asserting that
        /// the model's PageCount equals the parsed page count.
        /// </summary>
        private static string[] Pages(ReportViewModel report)
        {
            using (var document = PdfDocument.Open(report.DocumentBytes))
            {
                Assert.Equal(document.NumberOfPages, report.PageCount);
                return document.GetPages().Select(p => p.Text).ToArray();
            }
        }

        /// <summary>
        /// Each part must occur after the end of the previous match, using an ordinal,
        /// case-sensitive search; for the two "Malware (1):" parts, the second search starts after
        /// the first, so it has to find PC-TWO's heading.
        /// </summary>
        private static void AssertInOrder(string text, string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                var found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{part}' not found after position {at} in: {text}");
                at = found + part.Length;
            }
        }

        /// <summary>
        /// Each case uses the same scan. Files: 5 is 2 plus 3. Malware: 2 counts one copy on each
        /// computer, while "Malware found: 1" counts the shared AA11 once. The Suspicious verdict
        /// prints as Unknown. Programs: 4 counts the distinct SHA-1 values. The accented name
        /// prints as r?sum?.doc.
        /// </summary>
        [Theory]
        [InlineData(ReportKind.ExecutiveWithValkyrie, "ExecutiveReport_2026-12-18_1015.pdf",
            "Executive Report", "Workgroup OFFICE", "18.12.2026 10:15:30", "18.12.2026 10:17:05", "0:01:35",
            "Computers: 2", "Completed: 1", "Failed: 1", "Files: 5", "Malware: 2", "Unknown: 1", "Clean: 2",
            "Malware found: 1", "evil.exe - Malware", @"PC-ONE: C:\tmp\evil.exe", @"PC-TWO: D:\x\evil.exe")]
        [InlineData(ReportKind.DetailedPerDeviceWithValkyrie, "DetailedReportPerDevice_2026-12-18_1015.pdf",
            "Detailed Report Per Device", "18.12.2026 10:15:30",
            "PC-ONE (127.0.0.1) - this computer", "Status: Completed", "Files: 2", "Malware (1):", @"evil.exe C:\tmp\evil.exe",
            "Clean (1):", "notes.txt", "PC-TWO", "Status: Failed - agent lost", "Files: 3", "Malware (1):", @"D:\x\evil.exe",
            "Unknown (1):", "odd.bin", "Clean (1):", "r?sum?.doc")]
        [InlineData(ReportKind.DetailedPerProgramWithValkyrie, "DetailedReportPerProgram_2026-12-18_1015.pdf",
            "Detailed Report Per Program", "18.12.2026 10:15:30", "Programs: 4",
            "evil.exe - Malware", "SHA-1: AA11", @"PC-ONE: C:\tmp\evil.exe", @"PC-TWO: D:\x\evil.exe",
            "odd.bin - Unknown", @"PC-TWO: D:\x\odd.bin", "notes.txt - Clean", "r?sum?.doc - Clean")]
        public void EachKindReportsTheScanInTheUsersCulture(ReportKind kind, string fileName, params string[] lines)
        {
            // The thread culture is saved and then restored in finally, so a failing assertion
            // does not leave de-DE on the test thread for later tests.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var opened = 0;
                // The de-DE culture gives the dot-separated date and 24-hour times in the text,
                // while the file name keeps its own fixed pattern, with _1015 taken from the start
                // time.
                var report = Load(kind, Scan(), () => opened++);

                Assert.Equal(1, opened);
                Assert.Equal(fileName, report.FileName);
                var pages = Pages(report);
                Assert.Single(pages);
                // A single Replace pass turns each pair of spaces into one, so four spaces become
                // two, not one; the "Page 1 of 1" footer must come after every other expected
                // line.
                AssertInOrder(pages[0].Replace("  ", " "), lines.Concat(new[] { "Page 1 of 1" }).ToArray());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LongReportBreaksIntoNumberedPagesAndPagingStaysInside()
        {
            // 150 extra clean files on PC-TWO make the per-device report run to at least three
            // pages.
            var report = Load(ReportKind.DetailedPerDeviceWithValkyrie, Scan(150));

            var pages = Pages(report);
            Assert.True(pages.Length >= 3, "pages: " + pages.Length);
            for (var i = 0; i < pages.Length; i++)
                Assert.EndsWith($"Page {i + 1} of {pages.Length}", pages[i]);
            var text = string.Concat(pages);
            for (var i = 0; i < 150; i++)
                Assert.Single(text.Split(new[] { $@"\lib\f{i:000}.dll" }, StringSplitOptions.None).Skip(1));

            // Paging starts at page 1; PageUp is disabled there, and running it anyway keeps page
            // 1.
            Assert.Equal(1, report.CurrentPage);
            Assert.False(report.PageUpCommand.CanExecute(null));
            report.PageUpCommand.Execute(null);
            Assert.Equal(1, report.CurrentPage);
            // This runs one more PageDown than there are pages, and the page stops at the last
            // one.
            for (var i = 0; i <= pages.Length; i++) report.PageDownCommand.Execute(null);
            Assert.Equal(pages.Length, report.CurrentPage);
            Assert.False(report.PageDownCommand.CanExecute(null));
            Assert.True(report.PageUpCommand.CanExecute(null));
            // Assigning CurrentPage out of range clamps it: 0 gives 1, and 999 gives the page
            // count.
            report.CurrentPage = 0;
            Assert.Equal(1, report.CurrentPage);
            report.CurrentPage = 999;
            Assert.Equal(pages.Length, report.CurrentPage);
        }

        [Fact]
        public void WithoutAScanNoReportOpens()
        {
            var opened = 0;
            // Without a scan, no report opens and DocumentBytes stays null; paging then stays at
            // 0, even when 3 is assigned.
            var report = Load(ReportKind.ExecutiveWithValkyrie, null, () => opened++);

            Assert.Equal(0, opened);
            Assert.Null(report.DocumentBytes);
            report.PageDownCommand.Execute(null);
            report.CurrentPage = 3;
            Assert.Equal(0, report.CurrentPage);
        }
    }
}
