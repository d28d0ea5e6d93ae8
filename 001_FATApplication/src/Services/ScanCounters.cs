/*
 * File counts per computer of a running scan. The factory makes the counter of one computer, the
 * collection holds the counters by the computer's uid, and the manager hands out a computer's
 * counter, making it on first use, and drops them all when a new scan starts.
 */
using System;
using System.Collections.Generic;
using FAT.Application.Models.Apt;

namespace FAT.Application.Services
{
    /// <summary>
    /// ScanCounter holds the counts of one computer's files. Found is set from outside, and every
    /// other count changes only through Add.
    /// </summary>
    public class ScanCounter
    {
        public ScanCounter(Guid targetUid)
        {
            TargetUid = targetUid;
        }

        public Guid TargetUid { get; }

        /// <summary>
        /// Files found for the computer; Processed grows to it as each gets its verdict.
        /// </summary>
        public int Found { get; set; }

        public int Processed { get; private set; }

        public int Malware { get; private set; }

        public int Clean { get; private set; }

        public int InAnalysis { get; private set; }

        public int Unknown { get; private set; }

        public int NotAnalyzed { get; private set; }

        /// <summary>
        /// A computer with no files found reads as 100 percent. Otherwise 30 processed of 120 found
        /// gives 25. Nothing here keeps Processed at or below Found.
        /// </summary>
        public double Percentage => Found == 0 ? 100 : 100.0 * Processed / Found;

        /// <summary>
        /// Each call adds one to Processed and one to exactly one verdict count, so the five
        /// verdict counts always add up to Processed.
        /// </summary>
        public void Add(UiFinalVerdict verdict)
        {
            Processed++;
            switch (verdict)
            {
                case UiFinalVerdict.Malware:
                    Malware++;
                    break;
                case UiFinalVerdict.Clean:
                    Clean++;
                    break;
                case UiFinalVerdict.InProgress:
                    InAnalysis++;
                    break;
                case UiFinalVerdict.NotAnalyzed:
                    NotAnalyzed++;
                    break;
                // Unknown, and any verdict not matched above, is counted here.
                default:
                    Unknown++;
                    break;
            }
        }
    }

    public interface IScanCounterFactory
    {
        ScanCounter Create(Guid targetUid);
    }

    public class ScanCounterFactory : IScanCounterFactory
    {
        public ScanCounter Create(Guid targetUid)
        {
            return new ScanCounter(targetUid);
        }
    }

    public interface IScanCounterCollection
    {
        ScanCounter Find(Guid targetUid);

        void Add(ScanCounter counter);

        void Clear();
    }

    public class ScanCounterCollection : IScanCounterCollection
    {
        /// <summary>
        /// The dictionary holds at most one counter per target uid.
        /// </summary>
        private readonly Dictionary<Guid, ScanCounter> _counters = new Dictionary<Guid, ScanCounter>();

        public ScanCounter Find(Guid targetUid)
        {
            ScanCounter counter;
            // An unseen uid gives null, which GetCounter takes as the sign to create one.
            return _counters.TryGetValue(targetUid, out counter) ? counter : null;
        }

        public void Add(ScanCounter counter)
        {
            // Assigning through the indexer replaces a counter already held for the same uid,
            // where Dictionary.Add would throw.
            _counters[counter.TargetUid] = counter;
        }

        public void Clear()
        {
            _counters.Clear();
        }
    }

    public interface IScanCounterManager
    {
        ScanCounter GetCounter(Guid targetUid);

        void Reset();
    }

    public class ScanCounterManager : IScanCounterManager
    {
        private readonly IScanCounterFactory _factory;
        private readonly IScanCounterCollection _counters;

        public ScanCounterManager(IScanCounterFactory factory, IScanCounterCollection counters)
        {
            _factory = factory;
            _counters = counters;
        }

        /// <summary>
        /// The first call for a uid creates and stores the counter. Later calls return that same
        /// instance, so counts build up across the whole scan.
        /// </summary>
        public ScanCounter GetCounter(Guid targetUid)
        {
            var counter = _counters.Find(targetUid);
            if (counter == null)
            {
                counter = _factory.Create(targetUid);
                _counters.Add(counter);
            }
            return counter;
        }

        public void Reset()
        {
            // After a reset, the next GetCounter for any uid starts a new counter from zero.
            // Counters handed out earlier keep their values but are no longer returned.
            _counters.Clear();
        }
    }
}
