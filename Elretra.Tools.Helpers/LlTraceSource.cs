/*
 * Routes a named trace source's events to a log file through a private listener that prefixes each
 * line with the local time and event type. The file name and its settings live on a LogFile
 * object, and the settings properties pass straight through to it. Until InitLogging succeeds,
 * events go to whatever listeners the source already had. Every helper method ends in TraceEvent,
 * so the switch level filters all of them alike.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Lets a type expose the trace source it writes to.
    /// </summary>
    public interface ILlTraceSource
    {
        LlTraceSource Ts { get; }
    }

    /// <summary>
    /// A named trace source that writes its events, each on a line with its time and type, to a log file.
    /// </summary>
    public class LlTraceSource : TraceSource
    {
        /// <summary>
        /// Chooses how much of an exception TraceException writes.
        /// </summary>
        public enum ExceptionDetails
        {
            MessageOnly,
            AllExceptionDetail
        }

        /// <summary>
        /// Holds the log file name and settings; InitLogging initialises it before any listener is
        /// attached.
        /// </summary>
        private readonly LogFile _logFile = new LogFile();

        /// <summary>
        /// Starts at Information, so Verbose events are dropped until Level is lowered.
        /// </summary>
        public LlTraceSource(string name) : base(name, SourceLevels.Information)
        {
        }

        public SourceLevels Level
        {
            get => Switch.Level;
            set => Switch.Level = value;
        }

        public LogFile.PreviousLogFileAction PreviousFileAction
        {
            get => _logFile.PreviousFileAction;
            set => _logFile.PreviousFileAction = value;
        }

        public string EnabledSettingName
        {
            get => _logFile.EnabledSettingName;
            set => _logFile.EnabledSettingName = value;
        }

        public string PreviousLogFileSettingName
        {
            get => _logFile.PreviousLogFileSettingName;
            set => _logFile.PreviousLogFileSettingName = value;
        }

        /// <summary>
        /// Sends the events to logFileName, unless the enabled setting switches the log off.
        /// </summary>
        public void InitLogging(string logFileName, string previousLogFileName = null)
        {
            // GetFullPath runs first so that a bare file name still resolves to a parent directory
            // that can be created.
            var directory = Path.GetDirectoryName(Path.GetFullPath(logFileName));
            Directory.CreateDirectory(directory);
            _logFile.Init(logFileName, previousLogFileName);
            // A disabled log leaves the existing listeners in place, so events keep going where
            // they went before.
            if (!_logFile.IsEnabled)
                return;
            // Only this class's own listeners are disposed, which closes their writers; any other
            // listener is removed without being disposed.
            foreach (TraceListener listener in Listeners)
                (listener as LogFileListener)?.Dispose();
            Listeners.Clear();
            // The file is opened for append with AutoFlush, so each line reaches the disk at once.
            // The writer belongs to the listener until a later InitLogging disposes it.
            Listeners.Add(new LogFileListener(new StreamWriter(logFileName, true) { AutoFlush = true }));
            TraceInformation($"{Name}: logging to {logFileName}");
        }

        // TraceSource.TraceInformation reaches no listener under Mono: these send it as an event.
        public new void TraceInformation(string message) => TraceEvent(TraceEventType.Information, 0, message);

        public new void TraceInformation(string format, params object[] args) => TraceEvent(TraceEventType.Information, 0, format, args);

        public void TraceError(string message) => TraceEvent(TraceEventType.Error, 0, message);

        public void TraceError(string format, params object[] args) => TraceEvent(TraceEventType.Error, 0, format, args);

        public void TraceVerbose(string message) => TraceEvent(TraceEventType.Verbose, 0, message);

        public void TraceVerbose(string format, params object[] args) => TraceEvent(TraceEventType.Verbose, 0, format, args);

        /// <summary>
        /// CallerMemberName fills in where, so a call from Save writes "Save: exception ...".
        /// </summary>
        public void TraceException(Exception ex, [CallerMemberName] string where = "")
            => TraceException(ex, ExceptionDetails.AllExceptionDetail, where);

        public void TraceException(Exception ex, ExceptionDetails details, [CallerMemberName] string where = "")
        {
            // MessageOnly gives a line such as "IOException: message", while the full form uses
            // ToString, which includes the stack trace and inner exceptions.
            var text = details == ExceptionDetails.MessageOnly ? $"{ex.GetType().Name}: {ex.Message}" : ex.ToString();
            TraceEvent(TraceEventType.Error, 0, $"{where}: exception {text}");
        }

        public void TraceCaller(string message, [CallerMemberName] string caller = "")
            => TraceCaller(TraceEventType.Information, message, caller);

        public void TraceCaller(TraceEventType eventType, string message, [CallerMemberName] string caller = "")
            => TraceEvent(eventType, 0, $"{caller}: {message}");

        /// <summary>
        /// Lets callers skip building an expensive message that the switch would drop.
        /// </summary>
        public bool ShouldTrace(TraceEventType eventType) => Switch.ShouldTrace(eventType);

        private class LogFileListener : TextWriterTraceListener
        {
            public LogFileListener(TextWriter writer) : base(writer)
            {
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                // Honours the listener's Filter, then writes one line: the local time to
                // milliseconds, the event type in brackets, and the message.
                if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                    WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{eventType}] {message}");
            }

            /// <summary>
            /// string.Format runs only when args are present, so a message that contains braces and
            /// has no args is written unchanged rather than parsed.
            /// </summary>
            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
                => TraceEvent(eventCache, source, eventType, id, args == null || args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
