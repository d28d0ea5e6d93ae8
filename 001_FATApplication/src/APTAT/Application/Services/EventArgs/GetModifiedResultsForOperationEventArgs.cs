/*
 * Read-only event data for one round of changed scan results: computer results, file verdict
 * contexts and whether the operation has completed.
 */
using APTAT.Application.Models.Apt;
using FAT.Application.Models;

namespace APTAT.Application.Services.EventArgs
{
    public class GetModifiedResultsForOperationEventArgs : FAT.Application.Services.DomainEventArgs
    {
        /// <summary>
        /// The arrays are stored by reference, not copied, so later changes by the caller show
        /// through.
        /// </summary>
        public GetModifiedResultsForOperationEventArgs(IScanResultItem[] computerResults, IFileVerdictContext[] files, bool operationCompleted)
        {
            OperationCompleted = operationCompleted;
            Computers = computerResults;
            Files = files;
        }

        public bool OperationCompleted { get; }

        public IScanResultItem[] Computers { get; }

        public IFileVerdictContext[] Files { get; }
    }
}
