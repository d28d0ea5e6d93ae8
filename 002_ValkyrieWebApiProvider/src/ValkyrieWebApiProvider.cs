/*
 * Client for a remote file-analysis service: each public method posts one request to a fixed
 * endpoint under a configurable base URI and returns the parsed JSON reply. Most calls go through
 * CallValkyrie, which flattens the request into form fields, posts them with WebClient and
 * deserializes the body into the chosen reply type. The two file submissions instead upload a
 * multipart form through MultipartPostHelper, and they throw when the reply's return code is not
 * Success. SetBaseUri must run before any call, because every endpoint URI is built from that base
 * on each access. Most methods let exceptions escape, EndScan and SubmitEmail swallow them, and
 * EndScanWithErrorHandling retries.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;
using Valkyrie.WebApiProvider.Extensions;
using Valkyrie.WebApiProvider.Helpers;

namespace Valkyrie.WebApiProvider
{
    public class ValkyrieWebApiProvider : IValkyrieWebApiProvider
    {
        /// <summary>
        /// The instance's only state. It is set only by SetBaseUri and read by every endpoint
        /// property, so a change affects only later calls.
        /// </summary>
        private Uri _valkyrieBaseUri;

        /// <summary>
        /// Resolution follows Uri rules. With a base path ending in a slash, the name is appended;
        /// without one, the base's last segment is replaced. The trailing slash therefore matters.
        /// </summary>
        private Uri BasicInfoUri => new Uri(_valkyrieBaseUri, "fvs_basic_info");

        private Uri FullInfoUri => new Uri(_valkyrieBaseUri, "fvs_full_info");

        private Uri SubmitToManualAnalysisUri => new Uri(_valkyrieBaseUri, "fvs_submit_manual");

        private Uri SubmitToManualAnalysisWithoutFileUploadUri => new Uri(_valkyrieBaseUri, "fvs_submit_manual_sha1");

        private Uri SubmitToAutomaticAnalysisUri => new Uri(_valkyrieBaseUri, "fvs_submit_auto");

        private Uri ManualStatusUri => new Uri(_valkyrieBaseUri, "fvs_manual_status");

        private Uri RegisterWithMachineIdUri => new Uri(_valkyrieBaseUri, "fvs_register_with_machine_id");

        private Uri FinalizeScanUri => new Uri(_valkyrieBaseUri, "apt_finalize_scan");

        private Uri StartScanUri => new Uri(_valkyrieBaseUri, "apt_start_scan");

        private Uri EndScanUri => new Uri(_valkyrieBaseUri, "apt_end_scan");

        private Uri RegisterWithCamLicenseUri => new Uri(_valkyrieBaseUri, "fvs_register_with_cam_license");

        private Uri RegisterWithCamCredentialsUri => new Uri(_valkyrieBaseUri, "fvs_register_with_cam_credentials");

        private Uri CheckAnalysisResultUri => new Uri(_valkyrieBaseUri, "fvs_check_analysis_result");

        private Uri FatSubmitFilePaths => new Uri(_valkyrieBaseUri, "fat_submit_file_paths");

        private Uri FatEmailSubscription => new Uri(_valkyrieBaseUri, "fat_email_subscription");

        /// <summary>
        /// Compares upper-cased text, so any casing of staging anywhere in the base URI marks it as
        /// non-production.
        /// </summary>
        private bool IsProduction => !_valkyrieBaseUri.ToString().ToUpper().Contains("STAGING");

        public IBasicInfoResponse GetBasicInfo(InfoRequest request)
        {
            return CallValkyrie<BasicInfoResponse>(BasicInfoUri, request);
        }

        public RegisterWithResponse RegisterWithMachineId(RegisterWithMachineIdRequest request)
        {
            return CallValkyrie<RegisterWithResponse>(RegisterWithMachineIdUri, request);
        }

        public RegisterWithResponse RegisterWithCamLicense(RegisterWithCamLicenseRequest request)
        {
            return CallValkyrie<RegisterWithResponse>(RegisterWithCamLicenseUri, request);
        }

        public RegisterWithResponse RegisterWithCamCredentials(RegisterWithCamCredentials request)
        {
            return CallValkyrie<RegisterWithResponse>(RegisterWithCamCredentialsUri, request);
        }

        public StartAndFinalizeScanResponse StartScan(StartScanRequest request)
        {
            return CallValkyrie<StartAndFinalizeScanResponse>(StartScanUri, request);
        }

        /// <summary>
        /// Any failure, network or parse, is swallowed and yields null, so callers must check for
        /// null rather than catch.
        /// </summary>
        public StartAndFinalizeScanResponse EndScan(EndScanRequest request)
        {
            StartAndFinalizeScanResponse responseObject = null;
            try
            {
                responseObject = CallValkyrie<StartAndFinalizeScanResponse>(EndScanUri, request);
            }
            catch (Exception)
            {
                // Intentionally suppressed
            }
            return responseObject;
        }

        /// <summary>
        /// Repeats the end-scan call until the reply says Success or AptNoStartedScanFound, which
        /// both count as done. Any other return code, or an exception, leads to another attempt.
        /// </summary>
        public StartAndFinalizeScanResponse EndScanWithErrorHandling(EndScanRequest request)
        {
            bool isWork = false;
            int countOfCalls = 0;
            // Starts as an empty reply so that, when every attempt throws, the caller still gets
            // an object whose ReturnCode is the enum's default, not null.
            var lastResponse = new StartAndFinalizeScanResponse();
            // Allows up to 18 attempts with a 10-second pause after each, so a server that never
            // succeeds holds the calling thread for about 180 seconds plus request time.
            var maxCalls = 18;
            while (!isWork && countOfCalls < maxCalls)
            {
                try
                {
                    lastResponse = CallValkyrie<StartAndFinalizeScanResponse>(EndScanUri, request);
                    isWork = (lastResponse.ReturnCode == ErrorCodesEnum.Success || lastResponse.ReturnCode == ErrorCodesEnum.AptNoStartedScanFound);
                }
                catch (Exception)
                {
                    // Intentionally suppressed
                }
                finally
                {
                    // Counted in finally so that a throwing attempt still uses up one of the
                    // tries.
                    ++countOfCalls;
                }
                var sleepInMilliseconds = 10 * 1000;
                Thread.Sleep(sleepInMilliseconds);
            }
            return lastResponse;
        }

        public FullInfoResponse GetFullInfo(InfoRequest request)
        {
            return CallValkyrie<FullInfoResponse>(FullInfoUri, request);
        }

        /// <summary>
        /// The uploaded bytes come from filePath, while the part's file name is taken from
        /// request.FilePath, so the two may differ.
        /// </summary>
        public SubmitToManualResponse SubmitToManualAnalysis(SubmitToManualRequest request, string filePath, CancellationToken token)
        {
            // Path.GetFileName keeps only the last segment. A null or separator-ending path gives
            // a blank name, and the helper then falls back to filePath.
            string fileName = Path.GetFileName(request.FilePath);
            var dic = request.ToNameValueCollection();
            SubmitToManualResponse responseObject = JsonConvert.DeserializeObject<SubmitToManualResponse>(MultipartPostHelper.Post(filePath, SubmitToManualAnalysisUri.AbsoluteUri, dic, fileName, token));
            // A non-Success code becomes an InvalidOperationException whose message is the code's
            // Description text, or its member name when it has none.
            if (responseObject.ReturnCode != ErrorCodesEnum.Success)
            {
                throw new InvalidOperationException(responseObject.ReturnCode.GetEnumDescription());
            }

            return responseObject;
        }

        public SubmitToManualResponse SubmitToManualAnalysisWithoutUpload(SubmitToManualRequestSHA1 request)
        {
            return CallValkyrie<SubmitToManualResponse>(SubmitToManualAnalysisWithoutFileUploadUri, request);
        }

        /// <summary>
        /// The caller owns fileStream and must keep it open and positioned at its start.
        /// originalFilePath becomes the multipart filename, and a blank value throws before the
        /// upload.
        /// </summary>
        public SubmitToAutomaticResponse SubmitToAutomaticAnalysis(SubmitToAutomaticRequest request
            , FileStream fileStream
            , CancellationToken token
            , string originalFilePath)
        {
            var dic = request.ToNameValueCollection();
            SubmitToAutomaticResponse responseObject = JsonConvert.DeserializeObject<SubmitToAutomaticResponse>(MultipartPostHelper.Post(fileStream, SubmitToAutomaticAnalysisUri.AbsoluteUri, dic, originalFilePath, token));
            if (responseObject.ReturnCode != ErrorCodesEnum.Success)
            {
                throw new InvalidOperationException(responseObject.ReturnCode.GetEnumDescription());
            }

            return responseObject;
        }

        public ValkyrieResponse FatSubmitFiles(FatSubmitFilePathsRequest request)
        {
            return CallValkyrie<ValkyrieResponse>(FatSubmitFilePaths,request);
        }

        public ManualStatusResponse ManualStatus(ManualStatusRequest request)
        {
            return CallValkyrie<ManualStatusResponse>(ManualStatusUri, request);
        }

        public CheckAnalysisResultResponse CheckAnalysisResult(CheckAnalysisResultRequest request)
        {
            return CallValkyrie<CheckAnalysisResultResponse>(CheckAnalysisResultUri, request);
        }

        /// <summary>
        /// Posts an empty form to the given endpoint and is used by GetBasicInfoEmpty; otherwise it
        /// works like the overload below.
        /// </summary>
        private T CallValkyrie<T>(Uri apiUri)
        {
            Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Call {apiUri}");
            using (WebClient client = new WebClient())
            {
                if (ProxySettings.Proxy != null)
                {
                    client.Proxy = ProxySettings.Proxy;
                }
                NameValueCollection values = new NameValueCollection();
                byte[] response = client.UploadValues(apiUri, values);
                string responseString = Encoding.UTF8.GetString(response);
                Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Response for {apiUri} {Environment.NewLine}{responseString}");

                return JsonConvert.DeserializeObject<T>(responseString);
            }
        }

        /// <summary>
        /// Flattens the request with ToNameValueCollection and posts it as a URL-encoded form with
        /// WebClient.UploadValues, which sends a POST. It logs the URI and the raw reply through
        /// Trace with a UTC timestamp, then decodes the reply as UTF-8 JSON into T.
        /// </summary>
        private T CallValkyrie<T>(Uri apiUri, object request)
        {
            Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Call {apiUri}");
            var dic = request.ToNameValueCollection();
            using (WebClient client = new WebClient())
            {
                if (ProxySettings.Proxy != null)
                {
                    client.Proxy = ProxySettings.Proxy;
                }
                // UploadValues throws a WebException for an HTTP error status, so only successful
                // replies reach deserialization.
                byte[] response = client.UploadValues(apiUri, dic);
                string responseString = Encoding.UTF8.GetString(response);
                Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Response for {apiUri} {Environment.NewLine}{responseString}");
                // A reply body that is the literal null yields null for these reply classes.
                return JsonConvert.DeserializeObject<T>(responseString);
            }
        }

        /// <summary>
        /// Does not let a failed call escape. The exception is wrapped into a reply with ReturnCode
        /// None, carrying its message and the exception itself, so callers inspect the result
        /// instead.
        /// </summary>
        public ValkyrieResponse SubmitEmail(SubscribeEmailRequest request)
        {
            try
            {
                return CallValkyrie<ValkyrieResponse>(FatEmailSubscription, request);
            }
            catch(Exception e)
            {
                return new ValkyrieResponse()
                {
                    ResultMessage = e.Message,
                    Error = e,
                    ReturnCode = ErrorCodesEnum.None
                };
            }
        }

        //May be helpful in testing
        public Uri GetBaseUri()
        {
            return _valkyrieBaseUri;
        }

        //May be helpful in testing
        public void SetBaseUri(Uri uri)
        {
            // Takes effect from the next call, because endpoint URIs are rebuilt from this field
            // on every access.
            _valkyrieBaseUri = uri;
        }

        /// <summary>
        /// Calls the basic-info endpoint with no form fields at all, so the server receives no
        /// SHA-1, API key or scan ID.
        /// </summary>
        public IBasicInfoResponse GetBasicInfoEmpty()
        {
            return CallValkyrie<BasicInfoResponse>(BasicInfoUri);
        }
    }

}
