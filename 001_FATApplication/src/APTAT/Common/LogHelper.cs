/*
 * Writes one line per entry to the trace listeners (App.cs adds the trace.log listener).
 */
using System;
using System.Diagnostics;

namespace APTAT.Common
{
    public static class LogHelper
    {
        public static void Trace(TraceEventType eventType, string message)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}", DateTime.Now, eventType, message));
            System.Diagnostics.Trace.Flush();
        }
    }
}
