/*
 * A file's SHA-1 with its FLS verdict or its Valkyrie result (FileVerdictContext).
 */
using System;
using APTAT.Core.Descent.Apt;
using Valkyrie.WebApiProvider.Contracts;

namespace APTAT.Application.Models.Apt
{
    public interface IFileVerdictContext
    {
        string Sha1 { get; }

        CloudVerdict? FlsVerdict { get; }

        DateTime? FlsVerdictModifiedDate { get; }

        IBasicInfoResponse ValkyrieAnalysisResult { get; }

        DateTime? ValkyrieModifiedDate { get; }
    }
}
