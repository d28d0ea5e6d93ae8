/*
 * Stand-in for the Valkyrie file-verdict web service (and for the statistics endpoint the program
 * posts to): a small working replacement on 127.0.0.1 that keeps its state in memory. It answers
 * the provider's endpoints with the form fields and JSON names of the provider's contracts. An
 * uploaded file (multipart field file_data) is hashed with SHA-1 and judged by one rule: the
 * standard antivirus test file is malware, anything else is clean. A SHA-1 never uploaded is
 * unknown and asked for. Machine-id registration issues an api key; licence and credential
 * registration are always refused; a request with an unknown api key is refused.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace ValkyrieServer
{
    public sealed class StandInServer
    {
        /// <summary>The standard antivirus test file, the one content judged malware.</summary>
        public const string EicarTestString = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        // return_code numbers of the service (ErrorCodesEnum in the provider)
        private const int Success = 1, InvalidApiKey = 2, MissingParameter = 3, RegistrationRefused = 4,
            FileNotFound = 5, AnalysisNotFound = 6, AptNoStartedScanFound = 7;

        // verdict numbers of the service (ValkyrieVerdict in the provider)
        private const int Unknown = 0, Clean = 1, Malware = 2;

        private static readonly string[] CodeTexts =
        {
            "No answer", "Success", "The api key is missing or not valid", "A required parameter is missing",
            "The registration was refused", "The file is not known to the service", "No analysis has this id",
            "No started scan has this id"
        };

        private static readonly string[] Endpoints =
        {
            "fvs_basic_info", "fvs_full_info", "fvs_submit_manual", "fvs_submit_manual_sha1", "fvs_submit_auto",
            "fvs_manual_status", "fvs_check_analysis_result", "fvs_register_with_machine_id",
            "fvs_register_with_cam_license", "fvs_register_with_cam_credentials", "apt_start_scan", "apt_end_scan",
            "fat_submit_file_paths", "fat_email_subscription"
        };

        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _apiKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, FileRecord> _files = new Dictionary<string, FileRecord>();
        private readonly Dictionary<string, string> _analyses = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _manualAnalyses = new Dictionary<string, string>();
        private readonly Dictionary<string, ScanRecord> _scans = new Dictionary<string, ScanRecord>();
        private readonly List<SubmittedPath> _paths = new List<SubmittedPath>();
        private readonly List<EmailSubscription> _emails = new List<EmailSubscription>();
        private readonly List<UploadRecord> _uploads = new List<UploadRecord>();
        private readonly List<string> _statistics = new List<string>();
        private readonly List<string> _requests = new List<string>();
        private HttpListener _listener;
        private Thread _thread;

        public Uri BaseUri { get; private set; }

        public string[] RequestedPaths => Snapshot(_requests);
        public UploadRecord[] Uploads => Snapshot(_uploads);
        public ScanRecord[] Scans => Snapshot(_scans.Values);
        public SubmittedPath[] SubmittedPaths => Snapshot(_paths);
        public EmailSubscription[] EmailSubscriptions => Snapshot(_emails);
        public string[] StatisticsPosts => Snapshot(_statistics);

        public void Start(int port)
        {
            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Valkyrie stand-in" };
            _thread.Start();
        }

        public void Stop()
        {
            _listener?.Close();
            _thread?.Join(5000);
        }

        private T[] Snapshot<T>(IEnumerable<T> items)
        {
            lock (_lock)
            {
                return items.ToArray();
            }
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                string path = request.Url.AbsolutePath.Trim('/');
                lock (_lock)
                {
                    _requests.Add(path);
                }
                if (request.HttpMethod == "GET" && path == "apt_scan_details")
                {
                    string page = ScanPage(request.QueryString["apt_scan_id"]);
                    Write(context, page == null ? 404 : 200, "text/html", page ?? "<html><body>No scan has this id</body></html>");
                    return;
                }
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                if (request.HasEntityBody && request.ContentLength64 >= 0 && body.Length != request.ContentLength64)
                {
                    Write(context, 400, "text/plain", "The body is shorter than its Content-Length");
                    return;
                }
                if (request.HttpMethod != "POST" || (path != "cmc_statistics" && !Endpoints.Contains(path)))
                {
                    Write(context, 404, "text/plain", "Not found");
                    return;
                }
                if (path == "cmc_statistics")
                {
                    lock (_lock)
                    {
                        _statistics.Add(Encoding.UTF8.GetString(body.ToArray()));
                    }
                    Write(context, 200, "application/json", JsonConvert.SerializeObject(Result(Success)));
                    return;
                }
                FilePart file = null;
                string contentType = request.ContentType ?? string.Empty;
                NameValueCollection form = contentType.StartsWith("multipart/form-data")
                    ? ParseMultipart(body.ToArray(), contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"'), out file)
                    : HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body.ToArray()));
                Dictionary<string, object> answer;
                lock (_lock)
                {
                    answer = Answer(path, form, file);
                }
                Write(context, 200, "application/json", JsonConvert.SerializeObject(answer));
            }
            catch (Exception e)
            {
                try
                {
                    Write(context, 500, "text/plain", e.Message);
                }
                catch (Exception)
                {
                    // the client has gone
                }
            }
        }

        private Dictionary<string, object> Answer(string path, NameValueCollection form, FilePart file)
        {
            switch (path)
            {
                case "fvs_register_with_machine_id":
                    string machineId = form["machine_id"];
                    if (string.IsNullOrEmpty(machineId))
                        return Result(MissingParameter);
                    if (!_apiKeys.ContainsKey(machineId))
                        _apiKeys[machineId] = Guid.NewGuid().ToString("N");
                    return Result(Success, "api_key", _apiKeys[machineId]);
                case "fvs_register_with_cam_license":
                case "fvs_register_with_cam_credentials":
                    // a licence server and a sign-in service are never passed
                    return Result(RegistrationRefused);
            }
            if (!_apiKeys.ContainsValue(form["api_key"] ?? string.Empty))
                return Result(InvalidApiKey);

            string sha1 = (form["sha1"] ?? string.Empty).ToLowerInvariant();
            _files.TryGetValue(sha1, out FileRecord known);
            switch (path)
            {
                case "fvs_basic_info":
                case "fvs_full_info":
                    if (sha1.Length == 0)
                        return Result(MissingParameter);
                    var info = Result(Success, "sha1", sha1, "presence", known != null, "upload", known == null,
                        "verdict", known?.Verdict ?? Unknown, "white_listed", false);
                    if (known != null)
                    {
                        AddAnalysis(info, known);
                        if (path == "fvs_full_info")
                            info["basic_file_info"] = new Dictionary<string, object> { { "sha1", sha1 } };
                    }
                    return info;
                case "fvs_submit_manual":
                case "fvs_submit_manual_sha1":
                    FileRecord submitted = path == "fvs_submit_manual" ? Analyse(file) : known;
                    if (submitted == null)
                        return Result(file == null && path == "fvs_submit_manual" ? MissingParameter : FileNotFound);
                    string analysisId = Guid.NewGuid().ToString("N");
                    _analyses[analysisId] = submitted.Sha1;
                    _manualAnalyses[submitted.Sha1] = analysisId;
                    return Result(Success, "analysis_id", analysisId, "sha1", submitted.Sha1);
                case "fvs_submit_auto":
                    FileRecord uploaded = Analyse(file);
                    return uploaded == null
                        ? Result(MissingParameter)
                        : Result(Success, "sha1", uploaded.Sha1, "verdict", uploaded.Verdict);
                case "fvs_manual_status":
                    if (!_manualAnalyses.TryGetValue(sha1, out string latest))
                        return Result(AnalysisNotFound);
                    // A manual analysis is finished as soon as it is submitted. This status
                    // therefore always carries the file's stored Clean or Malware verdict and
                    // never Pending, which the provider's ManualStatusResponse allows while an
                    // analysis runs.
                    return Result(Success, "analysis_id", latest, "verdict", known.Verdict);
                case "fvs_check_analysis_result":
                    if (!_analyses.TryGetValue(form["analysis_id"] ?? string.Empty, out string analysed))
                        return Result(AnalysisNotFound);
                    var report = Result(Success, "sha1", analysed, "verdict", _files[analysed].Verdict, "white_listed", false,
                        "basic_file_info", new Dictionary<string, object> { { "sha1", analysed } });
                    AddAnalysis(report, _files[analysed]);
                    return report;
                case "apt_start_scan":
                    var scan = new ScanRecord(Guid.NewGuid().ToString("N"), DateTime.UtcNow);
                    _scans[scan.Id] = scan;
                    return Result(Success, "apt_scan_id", scan.Id);
                case "apt_end_scan":
                    string scanId = form["apt_scan_id"] ?? string.Empty;
                    if (!_scans.TryGetValue(scanId, out ScanRecord started) || started.Ended != null)
                        return Result(AptNoStartedScanFound);
                    started.Ended = DateTime.UtcNow;
                    int.TryParse(form["machine_count"], out int machineCount);
                    started.MachineCount = machineCount;
                    return Result(Success, "apt_scan_id", scanId);
                case "fat_submit_file_paths":
                    foreach (var filePath in JsonList<Dictionary<string, string>>(form["file_paths"]))
                    {
                        filePath.TryGetValue("machine_name", out string machineName);
                        filePath.TryGetValue("file_path", out string localPath);
                        _paths.Add(new SubmittedPath(form["scan_id"], sha1, machineName, localPath));
                    }
                    return Result(Success);
                default: // fat_email_subscription
                    _emails.Add(new EmailSubscription(form["scan_id"], JsonList<string>(form["customer_email_list"]),
                        JsonList<string>(form["salesman_email_list"])));
                    return Result(Success);
            }
        }

        private FileRecord Analyse(FilePart file)
        {
            if (file == null)
                return null;
            string sha1;
            using (var hash = SHA1.Create())
            {
                sha1 = string.Concat(hash.ComputeHash(file.Data).Select(b => b.ToString("x2")));
            }
            bool isMalware = Encoding.ASCII.GetString(file.Data).TrimEnd() == EicarTestString;
            if (!_files.TryGetValue(sha1, out FileRecord record))
                _files[sha1] = record = new FileRecord { Sha1 = sha1, FirstAnalysis = DateTime.UtcNow };
            // Only three of the provider's nine ValkyrieVerdict values ever leave this class. An
            // uploaded file is Clean or Malware by the test-file rule, and a SHA-1 never uploaded
            // reads as Unknown. Suspicious, MaybeMalware, Pending, SafeCloud, NotAnalyzed and
            // Unsupported are never sent.
            record.Verdict = isMalware ? Malware : Clean;
            record.LastAnalysis = DateTime.UtcNow;
            _uploads.Add(new UploadRecord(sha1, file.FileName, file.Data.Length, record.Verdict == Malware));
            return record;
        }

        private static void AddAnalysis(Dictionary<string, object> answer, FileRecord file)
        {
            answer["malware_probability"] = file.Verdict == Malware ? 1f : 0f;
            answer["first_analysis_date"] = file.FirstAnalysis;
            answer["last_analysis_date"] = file.LastAnalysis;
        }

        private static Dictionary<string, object> Result(int code, params object[] namesAndValues)
        {
            var answer = new Dictionary<string, object>
            {
                { "return_code", code },
                { "result_message", code == Success ? "OK" : "Error" },
                { "result_description", CodeTexts[code] }
            };
            for (int i = 0; i < namesAndValues.Length; i += 2)
                answer[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return answer;
        }

        private static List<T> JsonList<T>(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(json);
        }

        private string ScanPage(string scanId)
        {
            lock (_lock)
            {
                if (scanId == null || !_scans.TryGetValue(scanId, out ScanRecord scan))
                    return null;
                var page = new StringBuilder("<html><head><title>Scan ").Append(HttpUtility.HtmlEncode(scanId))
                    .Append("</title></head><body><h1>Scan ").Append(HttpUtility.HtmlEncode(scanId)).Append("</h1>")
                    .Append($"<p>Started {scan.Started:u}; ended {(scan.Ended == null ? "not yet" : scan.Ended.Value.ToString("u"))}; computers {scan.MachineCount}</p>")
                    .Append("<table><tr><th>Computer</th><th>Path</th><th>SHA-1</th><th>Verdict</th></tr>");
                foreach (var path in _paths.Where(p => p.ScanId == scanId))
                {
                    _files.TryGetValue(path.Sha1, out FileRecord file);
                    string verdict = file == null ? "Unknown" : file.Verdict == Malware ? "Malware" : "Clean";
                    page.Append("<tr><td>").Append(HttpUtility.HtmlEncode(path.MachineName)).Append("</td><td>")
                        .Append(HttpUtility.HtmlEncode(path.Path)).Append("</td><td>").Append(HttpUtility.HtmlEncode(path.Sha1))
                        .Append("</td><td>").Append(verdict).Append("</td></tr>");
                }
                return page.Append("</table></body></html>").ToString();
            }
        }

        private static void Write(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Reads the fields and the file_data part of a multipart body. Part headers may end their
        /// lines with CRLF or LF; field values are URL-encoded, as are file names.
        /// </summary>
        private static NameValueCollection ParseMultipart(byte[] body, string boundary, out FilePart file)
        {
            var form = new NameValueCollection();
            file = null;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int pos = start + delimiter.Length;
                int next = IndexOf(body, delimiter, pos);
                if (next < 0)
                    break; // the closing delimiter
                pos = Array.IndexOf(body, (byte)'\n', pos) + 1;
                string headers = string.Empty;
                while (pos > 0 && pos < next)
                {
                    int end = Array.IndexOf(body, (byte)'\n', pos);
                    string line = Encoding.UTF8.GetString(body, pos, end - pos).TrimEnd('\r');
                    pos = end + 1;
                    if (line.Length == 0)
                        break;
                    headers += line + "\n";
                }
                int contentEnd = next;
                if (contentEnd > pos && body[contentEnd - 1] == '\n')
                    contentEnd--;
                if (contentEnd > pos && body[contentEnd - 1] == '\r')
                    contentEnd--;
                var content = new byte[contentEnd - pos];
                Array.Copy(body, pos, content, 0, content.Length);
                string name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
                Match fileName = Regex.Match(headers, "filename=\"([^\"]*)\"");
                if (name == "file_data")
                    file = new FilePart { Data = content, FileName = HttpUtility.UrlDecode(fileName.Groups[1].Value) };
                else
                    form.Add(name, HttpUtility.UrlDecode(Encoding.UTF8.GetString(content)));
                start = next;
            }
            return form;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        private sealed class FilePart
        {
            public byte[] Data;
            public string FileName;
        }

        private sealed class FileRecord
        {
            public string Sha1;
            public int Verdict;
            public DateTime FirstAnalysis;
            public DateTime LastAnalysis;
        }
    }

    public sealed class ScanRecord
    {
        public ScanRecord(string id, DateTime started)
        {
            Id = id;
            Started = started;
        }

        public string Id { get; }
        public DateTime Started { get; }
        public DateTime? Ended { get; internal set; }
        public int MachineCount { get; internal set; }
    }

    public sealed class UploadRecord
    {
        public UploadRecord(string sha1, string fileName, long length, bool isMalware)
        {
            Sha1 = sha1;
            FileName = fileName;
            Length = length;
            IsMalware = isMalware;
        }

        public string Sha1 { get; }
        public string FileName { get; }
        public long Length { get; }
        public bool IsMalware { get; }
    }

    public sealed class SubmittedPath
    {
        public SubmittedPath(string scanId, string sha1, string machineName, string path)
        {
            ScanId = scanId;
            Sha1 = sha1;
            MachineName = machineName;
            Path = path;
        }

        public string ScanId { get; }
        public string Sha1 { get; }
        public string MachineName { get; }
        public string Path { get; }
    }

    public sealed class EmailSubscription
    {
        public EmailSubscription(string scanId, IList<string> customerEmails, IList<string> salesmanEmails)
        {
            ScanId = scanId;
            CustomerEmails = customerEmails.ToArray();
            SalesmanEmails = salesmanEmails.ToArray();
        }

        public string ScanId { get; }
        public string[] CustomerEmails { get; }
        public string[] SalesmanEmails { get; }
    }
}
