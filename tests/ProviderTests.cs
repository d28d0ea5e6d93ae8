/*
 * Drives ValkyrieWebApiProvider against an in-process ServerHost and checks each call both by its
 * response and by what the server recorded, such as uploads, requested paths, scans, submitted
 * paths and email subscriptions. The constructor gives each test a new host, a new provider and a
 * temp folder, and registers a machine id so calls can use a valid API key; Dispose stops the host
 * and deletes the folder. Files are written to disk first because the submit calls read from a
 * path or a stream. Some tests then point the provider at a closed port to see how each call
 * reports a failed connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;
using Valkyrie.WebApiProvider.Extensions;
using ValkyrieServer;
using Xunit;

namespace Security.Tests
{
    public class ProviderTests : IDisposable
    {
        private readonly ServerHost _host = new ServerHost();
        private readonly ValkyrieWebApiProvider _valkyrie = new ValkyrieWebApiProvider();
        private readonly string _apiKey;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "provider-tests-" + Guid.NewGuid().ToString("N"));

        public ProviderTests()
        {
            Directory.CreateDirectory(_folder);
            _valkyrie.SetBaseUri(_host.BaseUri);
            // Registration must succeed here, since every test uses this key.
            _apiKey = _valkyrie.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = "machine-1" }).ApiKey;
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_folder, true);
        }

        private string WriteFile(string name, byte[] content)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// Lowercase hex SHA-1, the form the responses are compared against.
        /// </summary>
        private static string Sha1Of(byte[] content)
        {
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(content).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Opens the file only for the duration of the call. A null apiKey uses the registered key.
        /// </summary>
        private SubmitToAutomaticResponse SubmitAuto(string path, string apiKey = null)
        {
            using (var stream = File.OpenRead(path))
                return _valkyrie.SubmitToAutomaticAnalysis(new SubmitToAutomaticRequest { ApiKey = apiKey ?? _apiKey }, stream, CancellationToken.None, path);
        }

        /// <summary>
        /// Port 0 lets the OS pick a free loopback port; stopping the listener then leaves an
        /// address where connections are refused.
        /// </summary>
        private static Uri DeadAddress()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new Uri($"http://127.0.0.1:{port}/");
        }

        [Fact]
        public void BasicAndFullInfo_UnknownUntilUploaded_ThenJudgedByContent()
        {
            byte[] eicar = Encoding.ASCII.GetBytes(StandInServer.EicarTestString);
            string sha1 = Sha1Of(eicar);
            var request = new InfoRequest(sha1, "endpoint", null, _apiKey, "C:\\eicar.com");

            // Before any upload the hash is unknown to the server: not present, upload wanted,
            // verdict Unknown. The call itself still returns Success.
            var unknown = _valkyrie.GetBasicInfo(request);
            Assert.Equal(ErrorCodesEnum.Success, unknown.ReturnCode);
            Assert.Equal((false, true, ValkyrieVerdict.Unknown), (unknown.Presence, unknown.Upload, unknown.Verdict));

            // Bytes from StandInServer.EicarTestString are judged Malware and other content Clean,
            // so verdicts here follow the file content.
            var uploaded = SubmitAuto(WriteFile("eicar.com", eicar));
            Assert.Equal((sha1, ValkyrieVerdict.Malware), (uploaded.SHA1, uploaded.Verdict));
            Assert.Equal(ValkyrieVerdict.Clean, SubmitAuto(WriteFile("clean.txt", Encoding.ASCII.GetBytes("hello"))).Verdict);

            // After the upload, the same request finds the hash present, wants no upload and
            // reports a malware probability of 1.
            var known = _valkyrie.GetBasicInfo(request);
            Assert.Equal((true, false, ValkyrieVerdict.Malware, 1f), (known.Presence, known.Upload, known.Verdict, known.MalwareProbability));
            var full = _valkyrie.GetFullInfo(request);
            Assert.Equal((sha1, ValkyrieVerdict.Malware), (full.BasicFileInfo.SHA1, full.Verdict));

            // the empty form carries no api key
            Assert.Equal(ErrorCodesEnum.InvalidApiKey, _valkyrie.GetBasicInfoEmpty().ReturnCode);
        }

        [Fact]
        public void ManualSubmission_UploadOrSha1_StatusAndAnalysisResult()
        {
            byte[] content = Encoding.ASCII.GetBytes("manual");
            string sha1 = Sha1Of(content);
            string local = WriteFile("local.bin", content);

            // The local path supplies the bytes, while FilePath supplies only the name. The
            // uploaded name is therefore the segment after the last forward slash, space included.
            var submitted = _valkyrie.SubmitToManualAnalysis(new SubmitToManualRequest { ApiKey = _apiKey, FilePath = @"/remote dir/my file.exe" }, local, CancellationToken.None);
            Assert.Equal(sha1, submitted.SHA1);
            // the name sent comes from request.FilePath, the bytes from the local file
            Assert.Equal("my file.exe", _host.Server.Uploads.Single().FileName);

            var status = _valkyrie.ManualStatus(new ManualStatusRequest { ApiKey = _apiKey, SHA1 = sha1 });
            Assert.Equal((submitted.AnalysisId, ValkyrieVerdict.Clean), (status.AnalysisId, status.Verdict));
            var result = _valkyrie.CheckAnalysisResult(new CheckAnalysisResultRequest(submitted.AnalysisId, _apiKey));
            // ToString has the form "SHA1: x Verdict: y". An unknown id gives AnalysisNotFound, an
            // empty SHA1 (hence the two spaces) and Verdict Unknown.
            Assert.Equal($"SHA1: {sha1} Verdict: Clean", result.ToString());
            var missing = _valkyrie.CheckAnalysisResult(new CheckAnalysisResultRequest("nope", _apiKey));
            Assert.Equal((ErrorCodesEnum.AnalysisNotFound, "SHA1:  Verdict: Unknown"), (missing.ReturnCode, missing.ToString()));

            // Submitting by hash works only for content the server already has, and it opens an
            // analysis with a new id. A single zero byte was never uploaded, so its hash gives
            // FileNotFound.
            var bySha1 = _valkyrie.SubmitToManualAnalysisWithoutUpload(new SubmitToManualRequestSHA1 { ApiKey = _apiKey, SHA1 = sha1 });
            Assert.Equal(ErrorCodesEnum.Success, bySha1.ReturnCode);
            Assert.NotEqual(submitted.AnalysisId, bySha1.AnalysisId);
            Assert.Equal(ErrorCodesEnum.FileNotFound, _valkyrie.SubmitToManualAnalysisWithoutUpload(new SubmitToManualRequestSHA1 { ApiKey = _apiKey, SHA1 = Sha1Of(new byte[1]) }).ReturnCode);

            // an upload refused by the service throws with the code's description
            var refused = Assert.Throws<InvalidOperationException>(() => _valkyrie.SubmitToManualAnalysis(new SubmitToManualRequest { ApiKey = "bad", FilePath = local }, local, CancellationToken.None));
            // Both submit forms turn a refused key into an InvalidOperationException whose message
            // is the code's enum description.
            Assert.Equal(ErrorCodesEnum.InvalidApiKey.GetEnumDescription(), refused.Message);
            Assert.Equal(ErrorCodesEnum.InvalidApiKey.GetEnumDescription(), Assert.Throws<InvalidOperationException>(() => SubmitAuto(local, "bad")).Message);
        }

        [Fact]
        public void Registration_MachineIdIssuesKey()
        {
            // Registering the same machine id again returns Success with the key issued in the
            // constructor.
            var again = _valkyrie.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = "machine-1" });
            Assert.Equal((ErrorCodesEnum.Success, _apiKey), (again.ReturnCode, again.ApiKey));
            Assert.False(string.IsNullOrEmpty(_apiKey));
        }

        [Fact]
        public void Scan_StartAndEnd_EndingTwiceEndsTheRetryLoop()
        {
            var started = _valkyrie.StartScan(new StartScanRequest { ApiKey = _apiKey });
            Assert.Equal(ErrorCodesEnum.Success, started.ReturnCode);

            // The machine count of 3 is recorded on the single scan the server holds.
            var ended = _valkyrie.EndScan(new EndScanRequest(_apiKey, 3, started.AptScanId));
            Assert.Equal((ErrorCodesEnum.Success, started.AptScanId), (ended.ReturnCode, ended.AptScanId));
            Assert.Equal(3, _host.Server.Scans.Single().MachineCount);

            // one try (and its 10 s pause) when no started scan is left
            var retried = _valkyrie.EndScanWithErrorHandling(new EndScanRequest(_apiKey, 3, started.AptScanId));
            Assert.Equal(ErrorCodesEnum.AptNoStartedScanFound, retried.ReturnCode);
            Assert.Equal(2, _host.Server.RequestedPaths.Count(p => p == "apt_end_scan"));

            Assert.Equal(ErrorCodesEnum.InvalidApiKey, _valkyrie.StartScan(new StartScanRequest { ApiKey = "bad" }).ReturnCode);
            // Against a closed port, EndScan returns null instead of throwing.
            _valkyrie.SetBaseUri(DeadAddress());
            Assert.Null(_valkyrie.EndScan(new EndScanRequest(_apiKey, 1, started.AptScanId)));
        }

        [Fact]
        public void FilePathsAndEmails_AreRecorded_EmailFailureComesBackAsNone()
        {
            var paths = _valkyrie.FatSubmitFiles(new FatSubmitFilePathsRequest
            {
                ApiKey = _apiKey, ScanId = "scan-1", Sha1 = "ABC",
                FilePaths = new[] { new FilePath { MachineName = "pc1", Path = @"C:\a b\x.exe" }, new FilePath { MachineName = "pc2", Path = "/y" } }
            });
            Assert.Equal(ErrorCodesEnum.Success, paths.ReturnCode);
            // The server lowercases the hash and keeps paths with spaces and backslashes intact,
            // one entry per FilePath in request order.
            Assert.Equal(new[] { "scan-1 abc pc1 C:\\a b\\x.exe", "scan-1 abc pc2 /y" }, _host.Server.SubmittedPaths.Select(p => $"{p.ScanId} {p.Sha1} {p.MachineName} {p.Path}"));

            var email = new SubscribeEmailRequest { ApiKey = _apiKey, ScanId = "scan-1", CustomerEmails = new[] { "a@b.c", "d@e.f" } };
            Assert.Equal(ErrorCodesEnum.Success, _valkyrie.SubmitEmail(email).ReturnCode);
            var recorded = _host.Server.EmailSubscriptions.Single();
            Assert.Equal(new[] { "a@b.c", "d@e.f" }, recorded.CustomerEmails);
            // Salesman emails were never set, and the server records them as an empty list.
            Assert.Empty(recorded.SalesmanEmails);

            _valkyrie.SetBaseUri(DeadAddress());
            var failed = _valkyrie.SubmitEmail(email);
            // A failed connection does not throw from SubmitEmail: the code is None, Error holds
            // the WebException, and ResultMessage repeats its message.
            Assert.Equal(ErrorCodesEnum.None, failed.ReturnCode);
            Assert.IsAssignableFrom<WebException>(failed.Error);
            Assert.Equal(failed.Error.Message, failed.ResultMessage);
        }

        [Fact]
        public void MultipartUpload_SendsTheExactBytes_FromTheStreamStart()
        {
            // 10000 bytes of i*7 truncated to a byte, followed by a line-break and double-dash
            // sequence like those between multipart parts. Any change to the body would alter the
            // hash or the length.
            byte[] content = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).Concat(Encoding.ASCII.GetBytes("\r\n--x\r\n")).ToArray();
            string path = WriteFile("binary.dat", content);
            Assert.Equal(Sha1Of(content), SubmitAuto(path).SHA1);
            Assert.Equal(content.Length, _host.Server.Uploads.Single().Length);
            // An empty file is still accepted and judged Clean.
            Assert.Equal(ValkyrieVerdict.Clean, SubmitAuto(WriteFile("empty.dat", new byte[0])).Verdict);

            // the full Length is declared, so a stream moved on never completes (cancelling aborts it)
            using (var stream = File.OpenRead(path))
            using (var cancel = new CancellationTokenSource(3000))
            {
                // The request declares the full file length, but only the bytes after position 10
                // remain, so the body never completes. The 3 s token aborts the call, and the test
                // asserts only that some exception is thrown.
                stream.Position = 10;
                Assert.ThrowsAny<Exception>(() => _valkyrie.SubmitToAutomaticAnalysis(new SubmitToAutomaticRequest { ApiKey = _apiKey }, stream, cancel.Token, path));
            }
            // Two uploads are recorded, the binary file and the empty file; the aborted upload is
            // not counted.
            Assert.Equal(2, _host.Server.Uploads.Length);
        }

        [Fact]
        public void FormFields_ComeFromJsonPropertyNames()
        {
            // Field names are the JSON property names in the asserted order, and the null scan id
            // becomes an empty value.
            var fields = new InfoRequest("s", "e", null, "k", "p").ToNameValueCollection();
            Assert.Equal(new[] { "sha1=s", "endpoint_id=e", "file_path=p", "apt_scan_id=", "api_key=k" }, fields.AllKeys.Select(k => k + "=" + fields[k]));

            var email = new SubscribeEmailRequest { CustomerEmails = new[] { "a@b.c" } }.ToNameValueCollection();
            // List fields are sent as JSON arrays, and a list that was never set becomes an empty
            // string.
            Assert.Equal(new[] { "a@b.c" }, JsonConvert.DeserializeObject<string[]>(email["customer_email_list"]));
            Assert.Equal(string.Empty, email["salesman_email_list"]);
        }
    }
}
