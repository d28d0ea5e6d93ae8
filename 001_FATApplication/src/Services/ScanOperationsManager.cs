/*
 * Keeps the scan operations of this run of the program. The manager opens an operation when a
 * scan starts and closes it with the totals of its computers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FAT.Application.Models;
using FAT.Application.Models.Apt;

namespace FAT.Application.Services
{
    public interface IScanOperationCollection : IEnumerable<IScanOperation>
    {
        void Add(IScanOperation operation);
    }

    public class ScanOperationCollection : IScanOperationCollection
    {
        private readonly List<IScanOperation> _items = new List<IScanOperation>();

        public void Add(IScanOperation operation)
        {
            lock (_items)
                _items.Add(operation);
        }

        /// <summary>
        /// Enumerates a copy, so operations added meanwhile do not break the enumeration.
        /// </summary>
        public IEnumerator<IScanOperation> GetEnumerator()
        {
            lock (_items)
                return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public interface IScanOperationsManager
    {
        ScanOperation Open(string devicesSourceDescription, bool isQuickScan, int computersCount);

        void Close(ScanOperation operation, ScanStatusEnum status, IFatScanComputerResult[] computerResults);
    }

    public class ScanOperationsManager : IScanOperationsManager
    {
        private readonly IScanOperationCollection _operations;

        public ScanOperationsManager(IScanOperationCollection operations)
        {
            _operations = operations;
        }

        public ScanOperation Open(string devicesSourceDescription, bool isQuickScan, int computersCount)
        {
            var operation = new ScanOperation
            {
                OperationUid = Guid.NewGuid(),
                Started = DateTime.Now,
                DevicesSourceDescription = devicesSourceDescription,
                IsQuickScan = isQuickScan,
                ComputersCount = computersCount,
                Status = ScanStatusEnum.InProgress
            };
            _operations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Files neither malware nor clean (unknown, in analysis, not analysed) count as unknown, so
        /// the three counts add up to the total.
        /// </summary>
        public void Close(ScanOperation operation, ScanStatusEnum status, IFatScanComputerResult[] computerResults)
        {
            operation.TotalFilesCount = computerResults.Sum(c => c.TotalFilesCount);
            operation.MalwareFilesCount = computerResults.Sum(c => c.MalwareFilesCount);
            operation.CleanFilesCount = computerResults.Sum(c => c.CleanFilesCount);
            operation.UnknownFilesCount = operation.TotalFilesCount - operation.MalwareFilesCount - operation.CleanFilesCount;
            operation.Finished = DateTime.Now;
            operation.Status = status;
        }
    }
}
