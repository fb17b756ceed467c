using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Formatting.Json;

namespace NORTENIX.Model.Logging
{
    /// <summary>
    /// Logs to files in the subfolder Log of a folder, one file per session, e.g.
    /// Log/Session_20240501083015123.jsnl, with one event in JSON per line.
    /// </summary>
    public static class LoggerConfigurationHelper
    {
        private const string LOGFOLDERNAME = "Log";
        private const string SESSIONFILEPREFIX = "Session_";
        private const string SESSIONFILEEXTENSION = ".jsnl";
        private const int RETAINEDFILESCOUNTLIMIT = 10;

        /// <summary>
        /// Adds the session file sink in the given folder, keeping the last ten session files.
        /// </summary>
        public static LoggerConfiguration File(LoggerConfiguration configuration, string logFileFolder)
            => configuration.WriteTo.File(logFileFolder, RollingInterval.Session, RETAINEDFILESCOUNTLIMIT);

        /// <summary>
        /// Begins a new log file for this session; the oldest files are deleted so that no more
        /// than retainedFilesCountLimit are kept.
        /// </summary>
        public static LoggerConfiguration File(this LoggerSinkConfiguration sinkConfiguration, string logFileFolder, RollingInterval rollingInterval, int retainedFilesCountLimit)
        {
            var folder = Path.Combine(logFileFolder, LOGFOLDERNAME);
            Directory.CreateDirectory(folder);

            foreach (var oldFile in GetSessionFiles(folder).SkipLast(Math.Max(retainedFilesCountLimit - 1, 0)))
            {
                try
                {
                    System.IO.File.Delete(oldFile);
                }
                catch (IOException)
                {
                    // Still written by a logger not yet closed; deleted with a later session.
                }
            }

            var stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            for (var count = 0; ; count++)
            {
                var path = Path.Combine(folder, SESSIONFILEPREFIX + stamp + (count == 0 ? string.Empty : "_" + count) + SESSIONFILEEXTENSION);
                try
                {
                    return sinkConfiguration.Sink(new SessionFileSink(path, new JsonFormatter(renderMessage: true)));
                }
                catch (IOException) when (System.IO.File.Exists(path))
                {
                    // Two sessions begun in the same millisecond.
                }
            }
        }

        /// <summary>
        /// The session files kept in the folders the logger writes to, oldest first.
        /// </summary>
        public static IEnumerable<string> GetLogFiles(ILogger logger)
            => FindSessionSinks(logger, 0)
                .Select(sink => Path.GetDirectoryName(sink.Path))
                .Distinct()
                .SelectMany(GetSessionFiles)
                .ToList();

        private static IEnumerable<string> GetSessionFiles(string folder)
            => Directory.GetFiles(folder, SESSIONFILEPREFIX + "*" + SESSIONFILEEXTENSION).OrderBy(x => x, StringComparer.Ordinal);

        /// <summary>
        /// Serilog does not show a logger's sinks, so they are looked up in its fields.
        /// </summary>
        private static IEnumerable<SessionFileSink> FindSessionSinks(object node, int depth)
        {
            if (node is SessionFileSink sessionSink)
                return new[] { sessionSink };

            if (node is IEnumerable<ILogEventSink> sinks)
                return sinks.SelectMany(x => FindSessionSinks(x, depth + 1)).ToList();

            if (node == null || depth > 8 || node.GetType().Assembly != typeof(Logger).Assembly)
                return Enumerable.Empty<SessionFileSink>();

            return node.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => typeof(ILogEventSink).IsAssignableFrom(x.FieldType) || typeof(IEnumerable<ILogEventSink>).IsAssignableFrom(x.FieldType))
                .SelectMany(x => FindSessionSinks(x.GetValue(node), depth + 1))
                .ToList();
        }
    }
}
