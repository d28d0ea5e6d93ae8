/*
 * Defines the client calls to the file-verdict service: three registrations, verdict lookups by
 * SHA-1, scan start and end, uploads for automatic or manual analysis, and manual status checks.
 * Later requests carry the ApiKey from a successful registration in RequestBase.ApiKey. The
 * example program first sets the base address and registers by machine id. It then looks each file
 * up and uploads it only when the lookup's Upload flag is set.
 */
using System;
using System.IO;
using System.Threading;
using Valkyrie.WebApiProvider.Contracts;

namespace Valkyrie.WebApiProvider
{
    /// <summary>
    /// The calls of the Valkyrie file-verdict web service (see ValkyrieWebApiProvider).
    /// </summary>
    public interface IValkyrieWebApiProvider
    {
        IBasicInfoResponse GetBasicInfo(InfoRequest request);
        IBasicInfoResponse GetBasicInfoEmpty();
        FullInfoResponse GetFullInfo(InfoRequest request);
        RegisterWithResponse RegisterWithMachineId(RegisterWithMachineIdRequest request);
        RegisterWithResponse RegisterWithCamLicense(RegisterWithCamLicenseRequest request);
        RegisterWithResponse RegisterWithCamCredentials(RegisterWithCamCredentials request);
        StartAndFinalizeScanResponse StartScan(StartScanRequest request);
        StartAndFinalizeScanResponse EndScan(EndScanRequest request);
        StartAndFinalizeScanResponse EndScanWithErrorHandling(EndScanRequest request);
        SubmitToManualResponse SubmitToManualAnalysis(SubmitToManualRequest request, string filePath, CancellationToken token);
        SubmitToManualResponse SubmitToManualAnalysisWithoutUpload(SubmitToManualRequestSHA1 request);
        /// <summary>
        /// The caller opens and disposes the stream. The example opens the file a second time for
        /// this call, after hashing it.
        /// </summary>
        SubmitToAutomaticResponse SubmitToAutomaticAnalysis(SubmitToAutomaticRequest request, FileStream fileStream, CancellationToken token, string originalFilePath);
        ValkyrieResponse FatSubmitFiles(FatSubmitFilePathsRequest request);
        ValkyrieResponse SubmitEmail(SubscribeEmailRequest request);
        ManualStatusResponse ManualStatus(ManualStatusRequest request);
        CheckAnalysisResultResponse CheckAnalysisResult(CheckAnalysisResultRequest request);
        Uri GetBaseUri();
        void SetBaseUri(Uri uri);
    }
}
