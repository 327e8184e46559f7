// Stand-in for the Windows Runtime's Windows.Foundation and Windows.Foundation.Diagnostics, which no
// package registry serves here. LoggingChannel does not reach Event Tracing for Windows: it writes
// each event (with its fields), message and value pair as one line to standard error.
using System;
using System.Collections.Generic;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Diagnostics
{
    public enum LoggingLevel
    {
        Verbose = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Critical = 4
    }

    public interface ILoggingChannel : IDisposable
    {
    }

    public sealed class LoggingOptions
    {
    }

    public sealed class LoggingFields
    {
        private readonly List<string> fields = new List<string>();

        public void AddString(string name, string value)
        {
            fields.Add(name + "=" + value);
        }

        public override string ToString()
        {
            return string.Join(" ", fields);
        }
    }

    public sealed class LoggingChannel : ILoggingChannel
    {
        private readonly string name;

        public LoggingChannel(string name, object options)
        {
            this.name = name;
        }

        // No session ever enables the channel here, so this is never raised.
        public event TypedEventHandler<ILoggingChannel, object> LoggingEnabled;

        public void LogEvent(string eventName)
        {
            LogEvent(eventName, null, LoggingLevel.Verbose);
        }

        public void LogEvent(string eventName, LoggingFields fields)
        {
            LogEvent(eventName, fields, LoggingLevel.Verbose);
        }

        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level)
        {
            Write(level, eventName + (fields == null ? "" : " " + fields));
        }

        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level, LoggingOptions options)
        {
            LogEvent(eventName, fields, level);
        }

        public void LogMessage(string eventString)
        {
            LogMessage(eventString, LoggingLevel.Verbose);
        }

        public void LogMessage(string eventString, LoggingLevel level)
        {
            Write(level, eventString);
        }

        public void LogValuePair(string value1, int value2)
        {
            LogValuePair(value1, value2, LoggingLevel.Verbose);
        }

        public void LogValuePair(string value1, int value2, LoggingLevel level)
        {
            Write(level, value1 + "=" + value2);
        }

        public void Dispose()
        {
        }

        private void Write(LoggingLevel level, string text)
        {
            Console.Error.WriteLine("[" + name + "][" + level + "] " + text);
        }
    }
}
