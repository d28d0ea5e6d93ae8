/*
 * Scan run: a custom scan of this computer (a temporary folder) and a remote target against the
 * stand-in server, started the way MainViewModel starts it; stopping; an unreachable service;
 * the e-mail subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ErrorEventArgs = APTAT.Application.Services.EventArgs.ErrorEventArgs;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore.Directory;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using FAT.Application.Services;
using Valkyrie.WebApiProvider;
using ValkyrieServer;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs real scans against the in-process server from ServerHost: a custom scan of a temporary
    /// folder on this computer together with a remote target, a scan cancelled during lookup, and a
    /// scan against a port where nothing listens. The constructor writes four files and points a
    /// DataService at a sibling data folder. NewAptService wires AptService to that DataService,
    /// and NewMainViewModel seeds StorageService with the targets, source description and custom
    /// options that StartScan reads. ScanThroughMainViewModel starts a scan and waits up to a
    /// minute for ValkyrieAnalyzeCompleted. Results are checked in the view model, in the server's
    /// records and in what DataService saved.
    /// </summary>
    public sealed class ScanTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fat-scan-" + Guid.NewGuid().ToString("N"));
        private readonly DataService _data;
        /// <summary>
        /// The local target uses this machine's own name; the remote one is expected to end Failed
        /// with whatever RemoteAgent.Scan reports for it.
        /// </summary>
        private readonly DirectoryItem _local = new DirectoryItem { Name = Environment.MachineName, IsLocalComputer = true, IsOnline = true, IPAddress = "127.0.0.1" };
        private readonly DirectoryItem _remote = new DirectoryItem { Name = "OTHER-PC", IsOnline = true, IPAddress = "127.0.0.2", TargetUid = Guid.NewGuid() };

        public ScanTests()
        {
            var files = Directory.CreateDirectory(Path.Combine(_folder, "files")).FullName;
            // The file written from the server's EicarTestString is expected to come back as
            // Malware.
            File.WriteAllText(Path.Combine(files, "eicar.com"), StandInServer.EicarTestString);
            File.WriteAllText(Path.Combine(files, "clean.exe"), "just a clean file");
            // copy.exe has the same content as clean.exe, so it has the same SHA-1: it is uploaded
            // once, and both paths are submitted.
            File.WriteAllText(Path.Combine(files, "copy.exe"), "just a clean file");
            // notes.txt is not among the expected results, which list only the three other names.
            File.WriteAllText(Path.Combine(files, "notes.txt"), "not looked up");
            _data = new DataService { Folder = Path.Combine(_folder, "data") };
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Each read builds new options that list only the files folder.
        /// </summary>
        private CustomScanOptions Options => new CustomScanOptions(new[] { new FolderItem(Path.Combine(_folder, "files"), "files") }, false);

        private AptService NewAptService(Uri baseUri)
        {
            // AptService and MainViewModel each get their own provider, both set to the same base
            // address.
            var provider = new ValkyrieWebApiProvider();
            provider.SetBaseUri(baseUri);
            return new AptService(provider, _data, new SystemInfoProvider(), new FatFileFilter(),
                new ScanOperationsManager(new ScanOperationCollection()), new ScanCounterManager(new ScanCounterFactory(), new ScanCounterCollection()), new ScanTimer());
        }

        private MainViewModel NewMainViewModel(AptService apt, Uri baseUri)
        {
            var provider = new ValkyrieWebApiProvider();
            provider.SetBaseUri(baseUri);
            var storage = new StorageService();
            // These are the storage keys the start-scan wizards fill, so StartScan sees what a
            // finished wizard would leave.
            storage.SetValue("CheckedDirectoryItems", new[] { _local, _remote });
            storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription { Type = ETargetsDiscovererType.Network, Description = "127.0.0.1-127.0.0.2" });
            storage.SetValue("CustomScanOptions", Options);
            return new MainViewModel(apt, _data, storage, null, null, null, provider);
        }

        private static async Task<ErrorEventArgs> ScanThroughMainViewModel(MainViewModel viewModel)
        {
            // TrySetResult keeps a second raise of the event from throwing.
            var analyzed = new TaskCompletionSource<ErrorEventArgs>();
            viewModel.ValkyrieAnalyzeCompleted += (s, e) => analyzed.TrySetResult(e);
            // The test waits for the completion event, not for this call, with a 60-second limit
            // after which the Same assertion fails.
            viewModel.StartScan(false);
            Assert.Same(analyzed.Task, await Task.WhenAny(analyzed.Task, Task.Delay(60000)));
            // By the time the event is raised, IsScanInProgress is already false.
            Assert.False(viewModel.IsScanInProgress);
            return analyzed.Task.Result;
        }

        [Fact]
        public async Task CustomScanLooksUpEachFileOnceSubmitsItsPathsAndSavesTheOperation()
        {
            using (var host = new ServerHost())
            {
                var apt = NewAptService(host.BaseUri);
                var progress = new List<double>();
                apt.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                var viewModel = NewMainViewModel(apt, host.BaseUri);
                Assert.Null((await ScanThroughMainViewModel(viewModel)).Error);
                // 0 % while this computer's files are counted, 100 % when the scan completes.
                Assert.Equal(0, progress.First());
                Assert.Equal(100, progress.Last());

                var result = viewModel.CurrentScanResult;
                Assert.True(viewModel.ShowResult);
                var local = result.ComputerResults.Single(c => c.IsLocal);
                Assert.Equal(ScanStage.Completed, local.ScanStage);
                // Only the three looked-up files are results; notes.txt is not among them.
                Assert.Equal(new[] { "clean.exe", "copy.exe", "eicar.com" }, local.BadFiles.Select(f => f.Name).OrderBy(n => n));
                Assert.Equal(UiFinalVerdict.Malware, local.BadFiles.Single(f => f.Name == "eicar.com").FinalVerdict);
                Assert.All(local.BadFiles.Where(f => f.Name != "eicar.com"), f => Assert.Equal(UiFinalVerdict.Clean, f.FinalVerdict));
                // The counts are 3 files in total: 1 malware, and 2 clean from clean.exe and its
                // copy.
                Assert.Equal(new[] { 3, 1, 2 }, new[] { local.TotalFilesCount, local.MalwareFilesCount, local.CleanFilesCount });

                string expectedMessage;
                var remote = result.ComputerResults.Single(c => !c.IsLocal);
                // The expected stage and message come from running RemoteAgent.Scan on the same
                // target, and that stage is also pinned to Failed.
                Assert.Equal(new RemoteAgent().Scan(_remote, out expectedMessage), remote.ScanStage);
                Assert.Equal(ScanStage.Failed, remote.ScanStage);
                Assert.Equal(expectedMessage, remote.StatusMessage);

                // The copy shares the clean file's SHA-1: two uploads in all, both its paths submitted.
                var scan = host.Server.Scans.Single();
                // The saved AptScanId is the id the server gave, the scan registered both targets,
                // and it was ended.
                Assert.Equal(scan.Id, result.ScanOperation.AptScanId);
                Assert.Equal(2, scan.MachineCount);
                Assert.NotNull(scan.Ended);
                // Two uploads, one for the malware file and one for the shared clean content,
                // while each of the three files had its path submitted.
                Assert.Equal(2, host.Server.Uploads.Length);
                var cleanSha1 = local.BadFiles.Single(f => f.Name == "clean.exe").Sha1;
                Assert.Equal(local.BadFiles.Where(f => f.Sha1 == cleanSha1).Select(f => f.Path).OrderBy(p => p),
                    host.Server.SubmittedPaths.Where(p => p.Sha1 == cleanSha1 && p.ScanId == scan.Id && p.MachineName == _local.Name).Select(p => p.Path).OrderBy(p => p));
                Assert.Equal(3, host.Server.SubmittedPaths.Length);

                // The operation is saved once, as Completed, with totals of 3, 1, 2 and 0 unknown.
                var saved = _data.LoadScanOperationResults().Single();
                Assert.Equal(ScanStatusEnum.Completed, saved.ScanOperation.Status);
                Assert.Equal(new[] { 3, 1, 2, 0 }, new[] { saved.ScanOperation.TotalFilesCount, saved.ScanOperation.MalwareFilesCount,
                    saved.ScanOperation.CleanFilesCount, saved.ScanOperation.UnknownFilesCount });
                Assert.Equal(UiFinalVerdict.Malware, saved.ComputerResults.Single(c => c.IsLocal).BadFiles.Single(f => f.Name == "eicar.com").FinalVerdict);
                Assert.Equal(expectedMessage, saved.ComputerResults.Single(c => !c.IsLocal).StatusMessage);

                viewModel.Email = "someone@example.com";
                // The subscription is sent for the current scan's server id, with the entered
                // address as its only e-mail.
                await viewModel.SubmitEmailAsync();
                var subscription = host.Server.EmailSubscriptions.Single();
                Assert.Equal(scan.Id, subscription.ScanId);
                Assert.Equal(new[] { "someone@example.com" }, subscription.CustomerEmails);
            }
        }

        [Fact]
        public async Task StoppedScanEndsUnfinishedTargetsCanceledAndIsStillSaved()
        {
            using (var host = new ServerHost())
            using (var stop = new CancellationTokenSource())
            {
                var apt = NewAptService(host.BaseUri);
                // Cancelling on the first LookingUp progress report stops the scan during lookup;
                // later calls to Cancel have no further effect.
                apt.ProgressChanged += (s, e) =>
                {
                    if (e.ScanStage == ScanStage.LookingUp)
                        stop.Cancel();
                };
                // This calls AptService directly, so MainViewModel and its storage are not
                // involved.
                var result = await apt.ScanAsync(new[] { _local, _remote }, null, false, Options, stop.Token);

                Assert.Equal(ScanStatusEnum.Canceled, result.ScanOperation.Status);
                // Every computer, the remote one included, ends Canceled; the operation is still
                // saved and the server's scan is still ended.
                Assert.All(result.ComputerResults, c => Assert.Equal(ScanStage.Canceled, c.ScanStage));
                Assert.Equal(ScanStatusEnum.Canceled, _data.LoadScanOperationResults().Single().ScanOperation.Status);
                Assert.NotNull(host.Server.Scans.Single().Ended);
            }
        }

        [Fact]
        public async Task UnreachableServiceFailsRegistrationAndTheEmailSubscription()
        {
            // Binding to port 0 picks a free port, which is released at once, so the address
            // points at a port with no listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var nowhere = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            var viewModel = NewMainViewModel(NewAptService(nowhere), nowhere);
            var errors = new List<Exception>();
            var emailFailed = new TaskCompletionSource<bool>();
            // One handler records each error and signals the e-mail failure; TrySetResult ignores
            // later raises.
            viewModel.ErrorOccurred += (s, e) =>
            {
                errors.Add(e.Exception);
                emailFailed.TrySetResult(true);
            };

            // The failed registration arrives as the completion event's Error, so no result is
            // shown and nothing is saved.
            Assert.IsType<ValkyrieRegistrationFailedException>((await ScanThroughMainViewModel(viewModel)).Error);
            Assert.False(viewModel.ShowResult);
            Assert.Empty(_data.LoadScanOperationResults());

            viewModel.Email = "someone@example.com";
            await viewModel.SubmitEmailAsync();
            // The e-mail failure comes through ErrorOccurred and is awaited for up to ten seconds;
            // it must be the only error raised, so the failed scan raised none there.
            Assert.Same(emailFailed.Task, await Task.WhenAny(emailFailed.Task, Task.Delay(10000)));
            Assert.IsType<ValkyrieRegistrationFailedException>(errors.Single());
        }
    }
}
