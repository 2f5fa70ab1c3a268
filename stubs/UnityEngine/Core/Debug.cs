// Stand-in for Unity's UnityEngine.Debug and its logger (ILogger, LogType, StackTraceLogType): writes to the console.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum StackTraceLogType { None, ScriptOnly, Full }

    public interface ILogger
    {
        LogType filterLogType { get; set; }
        bool logEnabled { get; set; }
    }

    public class Logger : ILogger
    {
        public LogType filterLogType { get; set; } = LogType.Log;
        public bool logEnabled { get; set; } = true;

        /// <summary>Exceptions always pass; otherwise the type must be at least as severe as the filter.</summary>
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            return filterLogType != LogType.Exception && logType <= filterLogType;
        }

        public void Log(LogType logType, object message)
        {
            if (!IsLogTypeAllowed(logType)) return;
            string text = message?.ToString() ?? "Null";
            Debug.RaiseLogged(logType, text);
            // Standard output stays the host's (what the game's console prints); the log goes to standard error.
            Console.Error.WriteLine(logType == LogType.Log ? text : $"{logType}: {text}");
        }
    }

    public static class Debug
    {
        private static Logger s_logger = new Logger();

        public static ILogger unityLogger => s_logger;
        /// <summary>A development build; the stand-in's is set by the host (and the tests, as the host).</summary>
        public static bool isDebugBuild { get; set; }

        /// <summary>Stand-in only: every message that passes the logger's filter (for hosts and tests).</summary>
        public static event Action<LogType, string> Logged;

        internal static void RaiseLogged(LogType type, string message) => Logged?.Invoke(type, message);
        internal static void ResetLogger() => s_logger = new Logger();

        public static void Log(object message) => s_logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => s_logger.Log(LogType.Log, message);
        public static void LogWarning(object message) => s_logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_logger.Log(LogType.Warning, message);
        public static void LogError(object message) => s_logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_logger.Log(LogType.Error, message);
        public static void LogException(Exception exception) => s_logger.Log(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => s_logger.Log(LogType.Exception, exception);
    }
}
