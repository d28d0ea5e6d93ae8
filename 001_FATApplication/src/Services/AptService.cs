/*
 * Runs one scan operation against the Valkyrie service: registers this computer once by its
 * machine id, starts the scan (apt scan id), scans each target, ends the scan and saves the
 * finished operation with its results. The local computer is scanned here: the files of the chosen
 * areas, kept and de-duplicated by IDistinctFileHelper, each hashed (SHA-1) and looked up, uploaded
 * when the service asks for it, and every path of each SHA-1 handed to the service. Another
 * computer goes through the RemoteAgent stand-in. Progress and per-computer counts are reported on
 * the scanning thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using APTAT.Common;
using APTAT.Core;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore.Directory;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;

namespace FAT.Application.Services
{
    public interface IAptService
    {
        event EventHandler<ScanProgressItem> ProgressChanged;

        /// <summary>
        /// The task ends with the saved result; it fails only when registration or the start of the
        /// scan on the service fails.
        /// </summary>
        Task<ScanOperationResult> ScanAsync(IList<DirectoryItem> targets, DevicesSourceDescription source, bool isQuickScan, CustomScanOptions customOptions, CancellationToken token);

        /// <summary>
        /// The api key of this computer, registering it by machine id on first use.
        /// </summary>
        string GetApiKey();
    }

    public class AptService : IAptService
    {
        /// <summary>
        /// Least time between two unforced progress reports of one computer.
        /// </summary>
        private static readonly TimeSpan ReportInterval = TimeSpan.FromMilliseconds(200);

        private readonly IValkyrieWebApiProvider _valkyrie;
        private readonly IDataService _dataService;
        private readonly ISystemInfoProvider _systemInfo;
        private readonly IDistinctFileHelper _fileHelper;
        private readonly IScanOperationsManager _operations;
        private readonly IScanCounterManager _counters;
        private readonly IScanTimer _timer;
        private readonly RemoteAgent _remoteAgent = new RemoteAgent();
        /// <summary>
        /// Serializes registration so that parallel callers register this machine with the service
        /// at most once.
        /// </summary>
        private readonly object _registrationLock = new object();
        /// <summary>
        /// The registered key, null until registration succeeds; a failed registration leaves it
        /// null, so the next call tries again.
        /// </summary>
        private string _apiKey;

        public AptService(IValkyrieWebApiProvider valkyrie, IDataService dataService, ISystemInfoProvider systemInfo, IDistinctFileHelper fileHelper,
            IScanOperationsManager operations, IScanCounterManager counters, IScanTimer timer)
        {
            _valkyrie = valkyrie;
            _dataService = dataService;
            _systemInfo = systemInfo;
            _fileHelper = fileHelper;
            _operations = operations;
            _counters = counters;
            _timer = timer;
        }

        public event EventHandler<ScanProgressItem> ProgressChanged;

        /// <summary>
        /// A cancelled scan still ends, is saved and comes back: the targets not finished end
        /// Canceled, and so does the operation.
        /// </summary>
        public Task<ScanOperationResult> ScanAsync(IList<DirectoryItem> targets, DevicesSourceDescription source, bool isQuickScan, CustomScanOptions customOptions, CancellationToken token)
        {
            // The whole operation runs on a thread-pool thread, and ProgressChanged is raised from
            // that thread.
            return Task.Run(() => Scan(targets, source, isQuickScan, customOptions, token));
        }

        /// <summary>
        /// An unreachable service counts as a refusal.
        /// </summary>
        public string GetApiKey()
        {
            lock (_registrationLock)
            {
                // Once a key is held, later calls return it without a web call.
                if (_apiKey != null)
                    return _apiKey;
                RegisterWithResponse response;
                try
                {
                    response = _valkyrie.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = _systemInfo.MachineId });
                }
                catch (WebException e)
                {
                    // A WebException is wrapped in the same exception type as a refusal, so
                    // callers handle one type.
                    throw new ValkyrieRegistrationFailedException("The Valkyrie service could not be reached: " + e.Message, e);
                }
                // A missing answer, a return code other than Success or an empty key are all
                // treated as refusal, and the key is not cached.
                if (response == null || response.ReturnCode != ErrorCodesEnum.Success || string.IsNullOrEmpty(response.ApiKey))
                    throw new ValkyrieRegistrationFailedException("The Valkyrie service refused to register this computer: "
                        + (response?.ResultDescription ?? "no answer"));
                return _apiKey = response.ApiKey;
            }
        }

        /// <summary>
        /// The system's critical areas, scanned by a quick scan and by a custom scan that asks for
        /// them: the start-up and temporary folders with their subfolders, and the files directly in
        /// the Windows and system folders.
        /// </summary>
        public static IEnumerable<(string Folder, bool Recursive)> CriticalAreas()
        {
            // GetFolderPath can return an empty string for a folder the system lacks; ScanLocal
            // passes over empty and missing folders.
            yield return (Environment.GetFolderPath(Environment.SpecialFolder.Startup), true);
            yield return (Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), true);
            yield return (Path.GetTempPath(), true);
            yield return (Environment.GetFolderPath(Environment.SpecialFolder.Windows), false);
            yield return (Environment.GetFolderPath(Environment.SpecialFolder.System), false);
        }

        private static IEnumerable<(string Folder, bool Recursive)> Areas(bool isQuickScan, CustomScanOptions customOptions)
        {
            // A custom scan walks each chosen folder with its subfolders and adds the critical
            // areas only when asked; a null folder list gives no folders.
            if (customOptions != null)
                return (customOptions.FolderItems ?? new FolderItem[0]).Select(f => (f.Path, true))
                    .Concat(customOptions.ScanCriticalAreas ? CriticalAreas() : Enumerable.Empty<(string, bool)>());
            if (isQuickScan)
                return CriticalAreas();
            // A full scan walks every fixed drive that is ready, from its root, with all
            // subfolders.
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .Select(d => (d.RootDirectory.FullName, true));
        }

        private ScanOperationResult Scan(IList<DirectoryItem> targets, DevicesSourceDescription source, bool isQuickScan, CustomScanOptions customOptions, CancellationToken token)
        {
            // The operation is opened before anything can fail, so even a failed start is closed
            // and recorded.
            var operation = _operations.Open(source?.Description, isQuickScan, targets.Count);
            var results = targets.Select(t => new FatScanComputerResult
            {
                Name = t.Name,
                IpAddress = t.IPAddress,
                IsLocal = t.IsLocalComputer,
                IsOnline = t.IsOnline,
                TargetUid = t.TargetUid == Guid.Empty ? Guid.NewGuid() : t.TargetUid,
                BadFiles = new IFatFileResult[0]
            }).ToArray();
            string apiKey;
            try
            {
                // Registration and the start of the scan are in one try: a failure of either
                // closes the operation Failed and rethrows, which faults the returned task before
                // any computer is scanned.
                apiKey = GetApiKey();
                var started = _valkyrie.StartScan(new StartScanRequest { ApiKey = apiKey });
                if (started.ReturnCode != ErrorCodesEnum.Success)
                    throw new InvalidOperationException("The Valkyrie service did not start the scan: " + started.ResultDescription);
                operation.AptScanId = started.AptScanId;
            }
            catch (Exception)
            {
                _operations.Close(operation, ScanStatusEnum.Failed, results);
                throw;
            }

            // Counters are reset once per operation, and each computer then gets its own counter
            // by TargetUid.
            _counters.Reset();
            _timer.Start();
            for (int i = 0; i < results.Length; i++)
            {
                var result = results[i];
                var counter = _counters.GetCounter(result.TargetUid);
                int index = i;
                // Time of this computer's last report; each computer starts again from zero, so
                // its first report is not throttled.
                var lastReport = TimeSpan.Zero;
                Action<bool> report = force =>
                {
                    // Unforced reports closer than ReportInterval are dropped: with the last
                    // report at 1.0 s, a call at 1.15 s is skipped and one at 1.2 s is sent.
                    if (!force && _timer.Elapsed - lastReport < ReportInterval)
                        return;
                    lastReport = _timer.Elapsed;
                    // The percentage counts finished computers as whole shares: for the second of
                    // four computers (index 1) while its files are still being counted, it is (1 +
                    // 0) * 100 / 4 = 25.
                    ProgressChanged?.Invoke(this, new ScanProgressItem
                    {
                        OperationUid = operation.OperationUid,
                        ComputerGuid = result.TargetUid,
                        ScanStage = result.ScanStage,
                        StatusMessage = result.StatusMessage,
                        TotalFilesCount = counter.Processed,
                        MalwareFilesCount = counter.Malware,
                        UnknownFilesCount = counter.Unknown,
                        FailedToAnalyzeFilesCount = counter.NotAnalyzed,
                        NoVerdictFilesCount = counter.InAnalysis,
                        // The computer's share stays at 0 while its files are being counted.
                        ProgressPercentage = (index + (result.ScanStage == ScanStage.Scanning ? 0 : counter.Percentage / 100)) * 100 / results.Length
                    });
                };
                // Lookups are cached by SHA-1 for this computer only, so identical contents at
                // several paths are looked up once.
                var verdicts = new Dictionary<string, IBasicInfoResponse>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // A cancellation between computers marks each remaining computer Canceled
                    // through the catch below, and the loop still runs to its end.
                    token.ThrowIfCancellationRequested();
                    if (targets[i].IsLocalComputer)
                    {
                        ScanLocal(operation.AptScanId, apiKey, result, counter, verdicts, Areas(isQuickScan, customOptions), report, token);
                    }
                    else
                    {
                        string message;
                        result.ScanStage = _remoteAgent.Scan(targets[i], out message);
                        result.StatusMessage = message;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from one computer ends only that computer: Canceled when the
                    // token was set, otherwise Failed with the exception's message, and the next
                    // computer is still scanned.
                    bool canceled = token.IsCancellationRequested;
                    result.ScanStage = canceled ? ScanStage.Canceled : ScanStage.Failed;
                    result.StatusMessage = canceled ? "The scan was stopped." : e.Message;
                    LogHelper.Trace(canceled ? TraceEventType.Information : TraceEventType.Error, $"Scan of {result.Name} ended {result.ScanStage}: {e}");
                }
                // A forced report after each computer, so its final stage and counts always reach
                // the listeners.
                report(true);
            }
            _timer.Stop();

            // The scan is ended on the service even after cancellation, so a cancelled operation
            // still ends and is saved.
            _valkyrie.EndScan(new EndScanRequest(apiKey, targets.Count, operation.AptScanId));
            // Canceled as soon as any computer was canceled, else Completed; computers that failed
            // do not change the operation's status.
            _operations.Close(operation, results.Any(r => r.ScanStage == ScanStage.Canceled) ? ScanStatusEnum.Canceled : ScanStatusEnum.Completed, results);
            var scanResult = new ScanOperationResult(operation, results);
            _dataService.SaveScanOperationResult(scanResult);
            return scanResult;
        }

        /// <summary>
        /// Files that cannot be read are kept with their reason and no verdict. The files and counts
        /// found so far stay in the result when the scan stops or fails.
        /// </summary>
        private void ScanLocal(string aptScanId, string apiKey, FatScanComputerResult result, ScanCounter counter, IDictionary<string, IBasicInfoResponse> verdicts,
            IEnumerable<(string Folder, bool Recursive)> areas, Action<bool> report, CancellationToken token)
        {
            // Every file read, whatever its verdict, including skipped ones.
            var files = new List<IFatFileResult>();
            // Paths on this computer grouped by SHA-1; a file with two copies gives one entry with
            // both paths.
            var pathsBySha1 = new Dictionary<string, List<FilePath>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Scanning holds the progress share at 0 while the areas are walked.
                result.ScanStage = ScanStage.Scanning;
                report(true);
                // The walk stops quietly on cancellation, so the token is checked right after it
                // to end this computer as Canceled rather than scan a partial list.
                var paths = _fileHelper.GetDistinctFiles(areas.Where(a => !string.IsNullOrEmpty(a.Folder) && Directory.Exists(a.Folder))
                    .SelectMany(a => EnumerateFiles(a.Folder, a.Recursive, token))).ToList();
                token.ThrowIfCancellationRequested();
                // Found is set once the full list is known, before any file is looked up.
                counter.Found = paths.Count;
                result.ScanStage = ScanStage.LookingUp;
                report(true);
                foreach (var path in paths)
                {
                    token.ThrowIfCancellationRequested();
                    var file = ReadFile(path);
                    if (file.SkipReason == null)
                    {
                        try
                        {
                            IBasicInfoResponse info;
                            // For a second file with the same SHA-1 the cached answer is used: no
                            // second lookup or upload.
                            if (!verdicts.TryGetValue(file.Sha1, out info))
                                verdicts[file.Sha1] = info = LookUp(file, aptScanId, apiKey, token);
                            // The verdict values are copied into each file, so every path of a
                            // SHA-1 carries the same verdict.
                            file.ValkyrieVerdictValue = info.Verdict;
                            file.MalwareProbabilityValue = info.MalwareProbability;
                            file.IsWhiteListed = info.IsWhiteListed;
                            List<FilePath> sha1Paths;
                            // Only files that were read and looked up are grouped; skipped files
                            // have no SHA-1 and are not sent.
                            if (!pathsBySha1.TryGetValue(file.Sha1, out sha1Paths))
                                pathsBySha1[file.Sha1] = sha1Paths = new List<FilePath>();
                            sha1Paths.Add(new FilePath { MachineName = result.Name, Path = file.Path });
                        }
                        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                        {
                            // A read error during upload skips the file like one that could not be
                            // hashed; other errors, such as a refused lookup, end this computer's
                            // scan.
                            Skip(file, e);
                        }
                    }
                    // The counter and the throttled report are updated for skipped files too.
                    files.Add(file);
                    counter.Add(file.FinalVerdict);
                    report(false);
                }
                // One submit call per distinct SHA-1 after all lookups, sent only when the whole
                // walk succeeded; a stop or failure before this point sends no paths.
                foreach (var pair in pathsBySha1)
                    _valkyrie.FatSubmitFiles(new FatSubmitFilePathsRequest { ApiKey = apiKey, ScanId = aptScanId, Sha1 = pair.Key, FilePaths = pair.Value.ToArray() });
                // Reached only without an exception; otherwise Scan sets Canceled or Failed.
                result.ScanStage = ScanStage.Completed;
            }
            finally
            {
                // Runs on success, stop and failure alike, so the files and counts gathered so far
                // always land in the result.
                result.BadFiles = files.ToArray();
                result.TotalFilesCount = counter.Processed;
                result.CleanFilesCount = counter.Clean;
                result.MalwareFilesCount = counter.Malware;
                result.InAnalysisFilesCount = counter.InAnalysis;
                result.UnknownFilesCount = counter.Unknown;
                result.NotAnalyzedFilesCount = counter.NotAnalyzed;
            }
        }

        /// <summary>
        /// Uploads the file when the service asks for it, then reads the verdict again.
        /// </summary>
        private IBasicInfoResponse LookUp(FatFileResult file, string aptScanId, string apiKey, CancellationToken token)
        {
            var request = new InfoRequest(file.Sha1, _systemInfo.MachineId, aptScanId, apiKey, file.Path);
            var info = Checked(_valkyrie.GetBasicInfo(request));
            // Without an upload request the first answer is the verdict; with one, the file costs
            // three service calls: lookup, upload and a second lookup.
            if (!info.Upload)
                return info;
            // ReadWrite sharing lets the upload read a file another process has open for writing.
            using (var stream = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                _valkyrie.SubmitToAutomaticAnalysis(new SubmitToAutomaticRequest { ApiKey = apiKey }, stream, token, file.Path);
            return Checked(_valkyrie.GetBasicInfo(request));
        }

        private static IBasicInfoResponse Checked(IBasicInfoResponse info)
        {
            // Any return code other than Success becomes an exception, which ends this computer's
            // scan as Failed.
            if (info.ReturnCode != ErrorCodesEnum.Success)
                throw new InvalidOperationException("The Valkyrie service did not look the file up: " + info.ResultDescription);
            return info;
        }

        private static FatFileResult ReadFile(string path)
        {
            // Name and path are set before the try, so a skipped file still shows where it was.
            var file = new FatFileResult { Name = Path.GetFileName(path), Path = path };
            try
            {
                var info = new FileInfo(path);
                file.Size = info.Length;
                file.Attributes = info.Attributes.ToString();
                file.Created = info.CreationTime;
                file.Modified = info.LastWriteTime;
                file.Accessed = info.LastAccessTime;
                // Version data and the hash are read after the file data; a read error part way
                // keeps what was filled and leaves Sha1 null.
                var version = FileVersionInfo.GetVersionInfo(path);
                file.Description = version.FileDescription;
                file.Version = version.FileVersion;
                file.Copyright = version.LegalCopyright;
                file.Product = version.ProductName;
                // The SHA-1 is written as 40 lowercase hex digits, two per byte; the verdict cache
                // and the SHA-1 grouping ignore letter case.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sha1 = SHA1.Create())
                    file.Sha1 = string.Concat(sha1.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Only read and access errors skip a file; any other exception ends this
                // computer's scan.
                Skip(file, e);
            }
            return file;
        }

        private static void Skip(FatFileResult file, Exception reason)
        {
            // The skip reason is the exception's message, and the verdict NotAnalyzed marks the
            // file as having no verdict.
            file.SkipReason = reason.Message;
            file.ValkyrieVerdictValue = ValkyrieVerdict.NotAnalyzed;
        }

        /// <summary>
        /// Folders that cannot be listed are passed over, and linked folders are not followed, so
        /// a link cannot lead the walk in a circle.
        /// </summary>
        private static IEnumerable<string> EnumerateFiles(string folder, bool recursive, CancellationToken token)
        {
            // A stack gives a depth-first walk without recursion, so deep trees do not deepen the
            // call stack.
            var pending = new Stack<DirectoryInfo>();
            pending.Push(new DirectoryInfo(folder));
            // Cancellation ends the walk without an exception; the caller checks the token
            // afterwards.
            while (pending.Count > 0 && !token.IsCancellationRequested)
            {
                var directory = pending.Pop();
                FileInfo[] files;
                DirectoryInfo[] subdirectories;
                // The folder is listed before anything is yielded because a yield return cannot
                // stand inside a try block that has a catch clause; a listing error thus drops the
                // folder's files and its subfolders together.
                try
                {
                    files = directory.GetFiles();
                    // A walk that is not recursive lists only the files directly in the folder.
                    subdirectories = recursive ? directory.GetDirectories() : new DirectoryInfo[0];
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    continue;
                }
                foreach (var file in files)
                    yield return file.FullName;
                // Subfolders that are reparse points, such as junctions and symbolic links, are
                // never pushed.
                foreach (var subdirectory in subdirectories.Where(d => (d.Attributes & FileAttributes.ReparsePoint) == 0))
                    pending.Push(subdirectory);
            }
        }
    }
}
