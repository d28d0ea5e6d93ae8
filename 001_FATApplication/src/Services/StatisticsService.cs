/*
 * Sends the application name and the counts of the saved scans through the CMC client every
 * sendUpdateTimerIntervalMs while the cmcStatistics setting is on. The timer is one-shot and is
 * re-armed after each send, so a slow post never overlaps the next one. A failed send is traced
 * and the next tick tries again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using APTAT.Common;
using APTAT.Core.CMC;
using FAT.Application.Properties;

namespace FAT.Application.Services
{
    public class StatisticsService : IStatisticsService
    {
        private readonly ICmcClient _client;
        private readonly IDataService _dataService;
        private readonly object _lock = new object();
        private Timer _timer;

        public StatisticsService(ICmcClient client, IDataService dataService)
        {
            _client = client;
            _dataService = dataService;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_timer == null)
                    _timer = new Timer(OnTick, null, Settings.Default.sendUpdateTimerIntervalMs, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void OnTick(object state)
        {
            // Read at every tick: the setting switches sending on and off while the timer runs.
            if (Settings.Default.cmcStatistics)
            {
                try
                {
                    var operations = _dataService.LoadScanOperationResults().Select(r => r.ScanOperation).ToList();
                    _client.SendStatistics(Settings.Default.applicationName, new Dictionary<string, int>
                    {
                        { "scans", operations.Count },
                        { "computers", operations.Sum(o => o.ComputersCount) },
                        { "files", operations.Sum(o => o.TotalFilesCount) },
                        { "malwareFiles", operations.Sum(o => o.MalwareFilesCount) }
                    });
                }
                catch (Exception e)
                {
                    LogHelper.Trace(TraceEventType.Warning, "Statistics not sent: " + e.Message);
                }
            }
            lock (_lock)
                _timer?.Change(Settings.Default.sendUpdateTimerIntervalMs, Timeout.Infinite);
        }
    }
}
