using MovieMaker.LogFactory.ITF;
using System;
using System.Diagnostics;

namespace MovieMaker.LogFactory
{
    /// <summary>
    /// Writes each entry, with its exception, to the trace listeners.
    /// </summary>
    public class TraceLog : ILog
    {
        public void Log(LogType type, string message, Exception exception = null)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{(exception == null ? "" : Environment.NewLine + exception)}");
        }
    }
}
