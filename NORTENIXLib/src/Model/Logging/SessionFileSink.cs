/*
 * A Serilog sink that writes each formatted event to one new file. A lock keeps Emit and Dispose
 * from using the writer at once. After Dispose, events are dropped.
 */
using System;
using System.IO;
using System.Text;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace NORTENIX.Model.Logging
{
    /// <summary>
    /// Writes the events of one session to a file of its own.
    /// </summary>
    internal class SessionFileSink : ILogEventSink, IDisposable
    {
        private readonly object locker = new object();
        private readonly ITextFormatter formatter;
        private StreamWriter writer;

        public SessionFileSink(string path, ITextFormatter formatter)
        {
            Path = path;
            this.formatter = formatter;
            // CreateNew throws an IOException if the file exists; the sharing flags let other
            // handles read or delete the file while it is open. AutoFlush writes each event out at
            // once.
            writer = new StreamWriter(new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), new UTF8Encoding(false))
            {
                AutoFlush = true
            };
        }

        public string Path { get; }

        public void Emit(LogEvent logEvent)
        {
            lock (locker)
            {
                // The writer is null after Dispose, so later events are skipped instead of
                // throwing.
                if (writer != null)
                    formatter.Format(logEvent, writer);
            }
        }

        public void Dispose()
        {
            lock (locker)
            {
                // A second Dispose finds null and does nothing.
                writer?.Dispose();
                writer = null;
            }
        }
    }
}
