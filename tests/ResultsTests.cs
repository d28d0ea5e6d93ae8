/*
 * Results: a saved scan opened from the previous scans and shown as the two result trees, the
 * details command's selection rule, the threat details of the selected file, the search box's row
 * rule and the order of computers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using APTAT.Core.Descent.Apt;
using FAT.Application;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using FAT.Application.Services;
using FAT.Application.Views;
using Valkyrie.WebApiProvider.Enums;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Saves a scan through DataService into a temporary folder, reopens it from the previous-scans
    /// model and checks the two result trees MainViewModel builds from it: computers with their
    /// files, and distinct files with the computers that hold them. It also checks SelectCommand's
    /// rule of exactly one selected file, ThreatDetailsViewModel following that selection,
    /// SearchFilter matching and the order ScanComputerResultComparer gives. xUnit makes a new
    /// instance for each test, so the constructor composes the program anew and points the resolved
    /// DataService at its own folder before it resolves MainViewModel. Dispose deletes that folder.
    /// </summary>
    public sealed class ResultsTests : IDisposable
    {
        /// <summary>
        /// A unique folder per instance keeps tests from reading each other's saved scans.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fat-results-" + Guid.NewGuid().ToString("N"));
        private readonly CompositionHelper _composition = new CompositionHelper();
        private readonly DataService _data;
        private readonly MainViewModel _viewModel;

        public ResultsTests()
        {
            _composition.RegisterModules(new[]
            {
                typeof(APTAT.Common.DependencyLocator),
                typeof(APTAT.DeploymentCore.DependencyLocator),
                typeof(APTAT.DAL.DependencyLocator.DependencyLocator),
                typeof(APTAT.Core.DependencyLocator.DependencyLocator),
                typeof(DependencyLocator)
            });
            _composition.Verify();
            // The resolved service is cast to DataService so Folder can be set before anything
            // saves or loads a scan.
            _data = (DataService)_composition.Resolve<IDataService>();
            _data.Folder = _folder;
            _viewModel = _composition.Resolve<MainViewModel>();
        }

        public void Dispose()
        {
            // The check is needed because tests that save nothing, such as the search and sort
            // tests, may never create the folder.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private static FatFileResult NewFile(string name, string sha1, CloudVerdict cloud, ValkyrieVerdict? verdict)
        {
            // The path is the name under one fixed folder; sha1 may be null, and the by-file tree
            // then tells that file apart by its path.
            return new FatFileResult { Name = name, Path = @"C:\data\" + name, Sha1 = sha1, Cloud = cloud, ValkyrieVerdictValue = verdict };
        }

        /// <summary>
        /// PC-B (online, failed) and PC-A (local, completed) both hold tool.exe; each has one file of its own.
        /// </summary>
        private ScanOperation SaveScan()
        {
            // AptScanId feeds the Valkyrie details link, and OperationUid is how the reopened scan
            // is matched to this one.
            var operation = new ScanOperation { OperationUid = Guid.NewGuid(), AptScanId = "scan-7", Started = DateTime.Now, ComputersCount = 2 };
            // PC-B is saved first so that sorting shows. tool.exe carries "AA" on one computer and
            // "aa" on the other, and the by-file tree treats them as one file. PC-A's LookingUp
            // stage and a.dll's missing SHA-1 and Pending verdict test how unfinished work is
            // shown.
            _data.SaveScanOperationResult(new ScanOperationResult(operation, new IFatScanComputerResult[]
            {
                new FatScanComputerResult { Name = "PC-B", IsOnline = true, ScanStage = ScanStage.Failed, TotalFilesCount = 2,
                    BadFiles = new IFatFileResult[] { NewFile("b.txt", "BB", CloudVerdict.Unknown, ValkyrieVerdict.Clean), NewFile("tool.exe", "AA", CloudVerdict.Malware, null) } },
                new FatScanComputerResult { Name = "PC-A", IsLocal = true, IsOnline = true, ScanStage = ScanStage.LookingUp, TotalFilesCount = 2,
                    BadFiles = new IFatFileResult[] { NewFile("tool.exe", "aa", CloudVerdict.Malware, null), NewFile("a.dll", null, CloudVerdict.Unknown, ValkyrieVerdict.Pending) } }
            }));
            return operation;
        }

        [Fact]
        public void OpeningAPreviousScanShowsItsComputersAndFiles()
        {
            var operation = SaveScan();
            var previous = _viewModel.PreviousScansViewModel;
            // Reload reads the saved scans from the folder; exactly one is expected.
            previous.Reload();
            previous.SelectedScan = previous.Scans.Single();
            // The link is the configured base address, then apt_scan_details, with the saved
            // AptScanId as the query value.
            Assert.Equal(FAT.Application.Properties.Settings.Default.valkyrieBaseAddress + "apt_scan_details?apt_scan_id=scan-7", previous.ValkyrieDetailsLink);

            // The Details menu item runs the command once more without a scan: nothing happens.
            _viewModel.OpenPreviousScanDetailsCommand.Execute(null);
            // With a null parameter, no scan becomes current.
            Assert.False(_viewModel.CurrentScanAvailable);
            // Passing the selected ScanOperation loads that scan as the current one and carries
            // over its details link.
            _viewModel.OpenPreviousScanDetailsCommand.Execute(previous.SelectedScan);

            Assert.True(_viewModel.CurrentScanAvailable);
            Assert.Equal(operation.OperationUid, _viewModel.CurrentScanResult.ScanOperation.OperationUid);
            Assert.Equal(previous.ValkyrieDetailsLink, _viewModel.ValkyrieDetailsLink);

            // Local computer first; each computer row holds its own files.
            var computers = _viewModel.ComputerItems.Cast<ThreatInfoComputerItem>().ToList();
            // The local PC-A sorts first even though it was saved second.
            Assert.Equal(new[] { "PC-A", "PC-B" }, computers.Select(c => c.Name));
            // A computer still at LookingUp shows as InProgress, and Failed stays Failed.
            Assert.Equal(new ScanStatus(ScanStatusEnum.InProgress), computers[0].Status);
            Assert.Equal(new ScanStatus(ScanStatusEnum.Failed), computers[1].Status);
            Assert.All(computers, c => Assert.True(c.IsComputer));
            var files = computers.Select(c => c.Items.Cast<ThreatInfoFileItem>().ToList()).ToList();
            // Files keep their saved order within a computer. tool.exe has no Valkyrie verdict but
            // a cloud verdict of Malware, so it shows Malware; a.dll is Pending and shows
            // InProgress.
            Assert.Equal(new[] { "tool.exe", "a.dll" }, files[0].Select(f => f.Name));
            Assert.Equal(new[] { "b.txt", "tool.exe" }, files[1].Select(f => f.Name));
            Assert.Equal(new List<UiFinalVerdict> { UiFinalVerdict.Malware, UiFinalVerdict.InProgress }, files[0].Select(f => f.Verdict).ToList());
            // A file row lists every computer holding the same SHA-1, with the case ignored, in
            // computer order.
            Assert.Equal(new[] { "PC-A", "PC-B" }, files[1][1].Computers.Select(c => c.Name));
            Assert.All(files.SelectMany(f => f), f => Assert.Empty(f.Items));

            // One row per distinct file (SHA-1 in any case; path without one), under it who holds it.
            var byFile = _viewModel.FileItems.Cast<ThreatInfoFileItem>().ToList();
            // "AA" and "aa" collapse into one tool.exe row, and a.dll, which has no SHA-1, gets
            // its own row. The order matches first appearance when walking PC-A and then PC-B.
            Assert.Equal(new[] { "tool.exe", "a.dll", "b.txt" }, byFile.Select(f => f.Name));
            Assert.Equal(new[] { 2, 1, 1 }, byFile.Select(f => f.ComputersCount));
            // b.txt is Clean from its Valkyrie verdict even though its cloud verdict is Unknown.
            Assert.Equal(new List<UiFinalVerdict> { UiFinalVerdict.Malware, UiFinalVerdict.InProgress, UiFinalVerdict.Clean }, byFile.Select(f => f.Verdict).ToList());
            Assert.Equal(new[] { "PC-A", "PC-B" }, byFile[0].Items.Cast<ThreatInfoComputerItem>().Select(c => c.Name));
            Assert.Equal(new[] { "PC-B" }, byFile[2].Items.Cast<ThreatInfoComputerItem>().Select(c => c.Name));
        }

        [Fact]
        public void DetailsNeedExactlyOneSelectedFileAndShowIt()
        {
            SaveScan();
            // The first loaded scan is opened directly, without going through the previous-scans
            // list.
            _viewModel.OpenPreviousScanDetailsCommand.Execute(_data.LoadScanOperationResults()[0].ScanOperation);
            var command = _viewModel.SelectCommand;
            var changes = 0;
            // CanExecuteChanged is counted to show that it is raised only when the answer flips:
            // computer alone gives false and no raise, then tool alone gives true and raise 1,
            // then two files give false and raise 2.
            command.CanExecuteChanged += (s, e) => changes++;
            var computer = (ThreatInfoComputerItem)_viewModel.ComputerItems[0];
            var tool = (ThreatInfoFileItem)computer.Items[0];

            // A computer row alone never enables the command, since only a single file row does.
            _viewModel.SelectedItems.Add(computer);
            Assert.False(command.CanExecute(null));
            _viewModel.SelectedItems.Clear();
            _viewModel.SelectedItems.Add(tool);
            Assert.True(command.CanExecute(null));
            Assert.Equal(1, changes);
            _viewModel.SelectedItems.Add(computer.Items[1]);
            Assert.False(command.CanExecute(null));
            Assert.Equal(2, changes);

            // A new collection is followed as well, also in its later changes.
            _viewModel.SelectedItems = new ObservableCollection<IThreatInfoItem> { tool };
            // Replacing the collection flips the answer to true (raise 3); adding to the new
            // collection flips it back (raise 4), so the model follows the collection it was
            // handed.
            Assert.True(command.CanExecute(null));
            // The details model resolved now shows the selected file and the names of the
            // computers holding it; once the selection is no longer a single file, a new resolve
            // gives a null File.
            var details = _composition.Resolve<ThreatDetailsViewModel>();
            Assert.Same(tool.File, details.File);
            Assert.Equal(new[] { "PC-A", "PC-B" }, details.Computers);

            _viewModel.SelectedItems.Add(computer);
            Assert.False(command.CanExecute(null));
            Assert.Equal(4, changes);
            Assert.Null(_composition.Resolve<ThreatDetailsViewModel>().File);
        }

        [Fact]
        public void SearchMatchesNameOrPathOrAChildRow()
        {
            // A file item with no holding computers is enough for matching, which uses only the
            // names and paths of the row and its children.
            var file = new ThreatInfoFileItem(NewFile("Tool.exe", "AA", CloudVerdict.Unknown, null), new IFatScanComputerResult[0], null);
            var computer = new ThreatInfoComputerItem(new FatScanComputerResult { Name = "PC-A" }, new[] { file });

            // Empty text matches everything. Matching ignores case and checks the name or the
            // path, and a computer row also matches when any child row does.
            Assert.True(SearchFilter.Matches(file, ""));
            Assert.True(SearchFilter.Matches(file, "tool"));
            Assert.True(SearchFilter.Matches(file, @"c:\DATA"));
            Assert.True(SearchFilter.Matches(computer, "pc-a"));
            Assert.True(SearchFilter.Matches(computer, "TOOL"));
            Assert.False(SearchFilter.Matches(computer, "other"));
        }

        [Fact]
        public void ComputersSortLocalThenOnlineThenDigitNamesThenByName()
        {
            var computers = new[]
            {
                new FatScanComputerResult { Name = "beta" },
                new FatScanComputerResult { Name = "9-pc" },
                new FatScanComputerResult { Name = "alpha" },
                new FatScanComputerResult { Name = "zeta", IsOnline = true },
                new FatScanComputerResult { Name = "omega", IsLocal = true, IsOnline = true }
            };

            Array.Sort(computers, new ScanComputerResultComparer());

            // omega is local, so it comes first; zeta is online, so it comes next. Among the
            // offline computers, the name starting with a digit, 9-pc, comes before alpha and
            // beta, which follow by name.
            Assert.Equal(new[] { "omega", "zeta", "9-pc", "alpha", "beta" }, computers.Select(c => c.Name));
        }
    }
}
