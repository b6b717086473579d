using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace EcResources.Logger
{
    /// <summary>
    /// Severity of a log message, lowest first. Warning is another name for Warn.
    /// </summary>
    public enum LogLevel
    {
        Verbose = 0,
        Info = 1,
        Warn = 2,
        Warning = Warn,
        Error = 3,
        Fatal = 4
    }

    public static class LogLevelHelper
    {
        /// <summary>
        /// Parses a level name (case-insensitive, e.g. "error" or "Warn"); an empty or unknown
        /// name gives defaultLevel.
        /// </summary>
        public static LogLevel Parse(LogLevel defaultLevel, string name)
        {
            LogLevel level;
            if (name != null && Enum.TryParse(name.Trim(), true, out level) && Enum.IsDefined(typeof(LogLevel), level))
                return level;
            return defaultLevel;
        }
    }

    /// <summary>
    /// A log target. It writes the messages at or above its own level.
    /// </summary>
    public abstract class LoggerBase
    {
        public LogLevel Level { get; private set; }

        public void SetLogLevel(LogLevel level)
        {
            Level = level;
        }

        internal void Log(LogLevel level, string message)
        {
            if (level >= Level) Write(level, message);
        }

        protected abstract void Write(LogLevel level, string message);

        protected static string Tag(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Verbose: return "DBG";
                case LogLevel.Info: return "INF";
                case LogLevel.Warn: return "WRN";
                default: return "ERR";
            }
        }
    }

    /// <summary>
    /// Appends one line per message to a file: time, level tag and text.
    /// </summary>
    public class FileLogger : LoggerBase
    {
        private readonly string _fileName;

        public FileLogger(string fileName)
        {
            _fileName = fileName;
        }

        protected override void Write(LogLevel level, string message)
        {
            try
            {
                File.AppendAllText(_fileName, string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} | {2}{3}",
                    DateTime.Now, Tag(level), message, Environment.NewLine));
            }
            catch (IOException)
            {
                // A log file that cannot be written must not stop the run.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Errors (Error and Fatal) go to stderr as "ERR | text", which callers of EniBuilder read as
    /// failure; the other levels go to stdout with their own tag.
    /// </summary>
    public class ConsoleLogger : LoggerBase
    {
        protected override void Write(LogLevel level, string message)
        {
            var line = Tag(level) + " | " + message;
            if (level >= LogLevel.Error)
                Console.Error.WriteLine(line);
            else
                Console.WriteLine(line);
        }
    }

    /// <summary>
    /// Passes messages to the registered loggers. The registered loggers are shared by every
    /// manager, so GlobalLogger and a manager created by a program write to the same targets.
    /// </summary>
    public class LogManager
    {
        private static readonly List<LoggerBase> Loggers = new List<LoggerBase>();

        public static LogManager GlobalLogger { get; } = new LogManager();

        public void RegisterLogger(LoggerBase logger)
        {
            lock (Loggers) Loggers.Add(logger);
        }

        /// <summary>
        /// Sets the level of every registered logger.
        /// </summary>
        public void SetLogLevel(LogLevel level)
        {
            lock (Loggers) Loggers.ForEach(l => l.SetLogLevel(level));
        }

        public void LogMsg(LogLevel level, string message)
        {
            lock (Loggers) Loggers.ForEach(l => l.Log(level, message));
        }

        public void LogError(string message)
        {
            LogMsg(LogLevel.Error, message);
        }

        public void LogWarn(string message)
        {
            LogMsg(LogLevel.Warn, message);
        }

        /// <summary>
        /// For an error in the program itself (see InternalError).
        /// </summary>
        public void LogInternal(string message)
        {
            LogMsg(LogLevel.Error, "Internal error: " + message);
        }

        /// <summary>
        /// For an exception the caller has caught and handled; the caller reports its outcome
        /// itself, so this is a warning.
        /// </summary>
        public void LogException(string context, Exception e)
        {
            LogMsg(LogLevel.Warn, context + ": " + e.Message);
        }
    }
}
