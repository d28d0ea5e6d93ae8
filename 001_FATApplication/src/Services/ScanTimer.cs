/*
 * Measures how long the current scan has run.
 */
using System;
using System.Diagnostics;

namespace FAT.Application.Services
{
    public interface IScanTimer
    {
        void Start();

        void Stop();

        TimeSpan Elapsed { get; }
    }

    public class ScanTimer : IScanTimer
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        /// <summary>
        /// Starts again from zero.
        /// </summary>
        public void Start()
        {
            _stopwatch.Restart();
        }

        public void Stop()
        {
            _stopwatch.Stop();
        }

        public TimeSpan Elapsed => _stopwatch.Elapsed;
    }
}
