/*
 * Holds a file's SHA-1 with a verdict from one of two sources: each constructor fills either the
 * FLS verdict and its date or the Valkyrie result and its date, leaving the other pair null.
 */
using System;
using APTAT.Core.Descent.Apt;
using Valkyrie.WebApiProvider.Contracts;

namespace APTAT.Application.Models.Apt
{
    public class FileVerdictContext : IFileVerdictContext
    {
        public FileVerdictContext(string sha1, CloudVerdict flsVerdict, DateTime modifiedDate)
        {
            Sha1 = sha1;
            FlsVerdictModifiedDate = modifiedDate;
            FlsVerdict = flsVerdict;
        }

        public FileVerdictContext(string sha1, IBasicInfoResponse valkyrieAnalysisResult, DateTime modifiedDate)
        {
            Sha1 = sha1;
            ValkyrieModifiedDate = modifiedDate;
            ValkyrieAnalysisResult = valkyrieAnalysisResult;
        }

        public string Sha1 { get; }

        public CloudVerdict? FlsVerdict { get; }

        public DateTime? FlsVerdictModifiedDate { get; }

        public IBasicInfoResponse ValkyrieAnalysisResult { get; }

        /// <summary>
        /// The only settable property, so it can change after construction, even on an instance
        /// built from an FLS verdict.
        /// </summary>
        public DateTime? ValkyrieModifiedDate { get; set; }
    }
}
