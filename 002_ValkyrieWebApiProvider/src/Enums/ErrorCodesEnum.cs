using System.ComponentModel;

namespace Valkyrie.WebApiProvider.Enums
{
    /// <summary>
    /// The service's return_code, sent as a number. None (0) is no answer at all, so a response
    /// without a return code never reads as Success.
    /// </summary>
    public enum ErrorCodesEnum
    {
        [Description("No answer from the service")]
        None = 0,

        [Description("Success")]
        Success = 1,

        [Description("The api key is missing or not valid")]
        InvalidApiKey = 2,

        [Description("A required parameter is missing")]
        MissingParameter = 3,

        [Description("The registration was refused")]
        RegistrationRefused = 4,

        [Description("The file is not known to the service")]
        FileNotFound = 5,

        [Description("No analysis has this id")]
        AnalysisNotFound = 6,

        [Description("No started scan has this id")]
        AptNoStartedScanFound = 7
    }
}
