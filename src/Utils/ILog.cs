/*
 * The logging contract every part of the program writes through, and its three implementations:
 * one that drops everything, one that appends timestamped lines to a text file, and one that
 * forwards each call to several others.
 */
using System;
using System.IO;

namespace USB2Cloud.Utils
{
    public interface ILog
    {
        void Log(string message);
        void Log(string format, params object[] args);
        void Log(Exception ex);
    }

    public class NoLoggingLogger : ILog
    {
        /// <summary>
        /// Every member has an empty body, so calls cost nothing and record nothing.
        /// </summary>
        public void Log(string message)
        {
        }
        public void Log(string format, params object[] args)
        {
        }
        public void Log(Exception ex)
        {
        }
    }

    public class TextFileLogger : ILog
    {
        private readonly string _filePath;
        /// <summary>
        /// The lock serializes appends only within this instance; two loggers built on the same
        /// path do not share it.
        /// </summary>
        private readonly object _lockObject = new object();

        public TextFileLogger(string filePath)
        {
            _filePath = filePath;
        }

        public void Log(string message)
        {
            lock (_lockObject)
            {
                // File.AppendAllText creates a missing file, but throws when the folder does not
                // exist; each line starts with the local time to the millisecond.
                File.AppendAllText(_filePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }

        public void Log(string format, params object[] args)
        {
            // string.Format throws a FormatException when a placeholder has no matching argument.
            Log(string.Format(format, args));
        }

        public void Log(Exception ex)
        {
            // Exception.ToString gives the type, the message, the stack trace and any inner
            // exceptions.
            Log(ex.ToString());
        }
    }

    public class MultiLogger : ILog
    {
        private readonly ILog[] _logs;

        public MultiLogger(params ILog[] logs)
        {
            // Keeps the array it was given, not a copy, so replacing an element later changes
            // where messages go.
            _logs = logs;
        }

        public void Log(string message)
        {
            // Loggers are called in array order, and an exception from one stops those after it.
            foreach (var log in _logs)
                log.Log(message);
        }

        public void Log(string format, params object[] args)
        {
            foreach (var log in _logs)
                log.Log(format, args);
        }

        public void Log(Exception ex)
        {
            foreach (var log in _logs)
                log.Log(ex);
        }
    }
}
