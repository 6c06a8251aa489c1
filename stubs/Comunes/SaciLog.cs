// Stand-in for the maker's SaciLog library: only the members that src/Sql.cs calls.
using System;

namespace SaciLog
{
    public enum TraceEventType { Critical = 1, Error = 2, Warning = 4, Information = 8, Verbose = 16 }

    public class LogEntry
    {
        public string Message, Category, Title;
        public TraceEventType Severity;

        public LogEntry(string message, string category, int priority, int eventId, TraceEventType severity, string title)
        {
            Message = message; Category = category; Severity = severity; Title = title;
        }
    }

    public static class Logger
    {
        /// <summary>
        /// Writes the entry as one line to standard error.
        /// </summary>
        public static void Write(LogEntry entry)
        {
            Console.Error.WriteLine(entry.Severity + " | " + entry.Title + " | " + entry.Category + " | " + entry.Message.Replace("\n", " "));
        }
    }
}
