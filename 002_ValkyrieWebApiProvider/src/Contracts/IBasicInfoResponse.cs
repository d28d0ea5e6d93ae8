/*
 * Gives read-only access to the service's verdict record for one file. The analysis dates and the
 * malware probability are nullable, so each can be absent. ReturnCode None means there was no
 * answer.
 */
using System;
using System.Collections.Generic;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// The service's verdict record of one file.
    /// </summary>
    public interface IBasicInfoResponse
    {
        DateTime? FirstAnalysisDate { get; }
        DateTime? LastAnalysisDate { get; }
        float? MalwareProbability { get; }
        bool Presence { get; }
        bool Upload { get; }
        ErrorCodesEnum ReturnCode { get; }
        string ResultDescription { get; }
        string ResultMessage { get; }
        string SHA1 { get; }
        string SubmitToken { get; }
        ValkyrieVerdict Verdict { get; }
        string VerdictSource { get; }
        bool IsWhiteListed { get; }
        /// <summary>
        /// FileCategories names no member, so each category reads only as its number.
        /// </summary>
        FileCategories[] CategoryIds { get; }
        Dictionary<string, string> FilesystemPermissions { get; }
    }
}
