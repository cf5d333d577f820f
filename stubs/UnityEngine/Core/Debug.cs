// Stand-in for UnityEngine (CoreModule): logging to standard output and the player's log file (with type and context), the logger, assertions; drawing helpers draw nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }
    public interface ILogger : ILogHandler
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(LogType logType, string tag, object message, Object context);
        void Log(object message);
        void Log(string tag, object message);
        void Log(string tag, object message, Object context);
    }

    // Writes each entry to standard output and to Application.consoleLogPath, and raises Application.logMessageReceived.
    // As the engine does, the first entry of a run in a folder moves that folder's last log aside (Player-prev.log); a
    // run whose working folder changes (tests) keeps a log in each folder.
    sealed class ConsoleLogHandler : ILogHandler
    {
        static readonly HashSet<string> s_logsStarted = new HashSet<string>();
        static StreamWriter s_log;
        static string s_logFolder;

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(logType, msg, context, Environment.StackTrace);
        }
        public void LogException(Exception exception, Object context)
            => Write(LogType.Exception, exception == null ? "null" : exception.GetType().FullName + ": " + exception.Message, context, exception?.StackTrace ?? "");
        internal static void Write(LogType type, string msg, Object context, string stack)
        {
            string prefix = type switch { LogType.Log => "", LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Assert => "Assert: ", _ => "Exception: " };
            string ctx = (object)context != null ? $" (context: {(context ? context.name : "destroyed")})" : "";
            lock (typeof(ConsoleLogHandler))
            {
                string text = prefix + msg + ctx + (type == LogType.Exception && !string.IsNullOrEmpty(stack) ? Environment.NewLine + stack : "");
                Console.Out.WriteLine(text);
                if (s_logFolder != Environment.CurrentDirectory)
                {
                    s_log?.Dispose();
                    s_logFolder = Environment.CurrentDirectory;
                    string path = Application.consoleLogPath;
                    if (s_logsStarted.Add(path) && File.Exists(path)) File.Move(path, path.Insert(path.Length - ".log".Length, "-prev"), true);
                    s_log = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
                }
                s_log.WriteLine(text);
            }
            Application.RaiseLog(msg, stack, type);
        }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType logType)
        {
            return logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);
        }
        static string S(object o) => o == null ? "Null" : o is Object u && !u ? "null" : o.ToString();
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", S(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", S(message)); }
        public void Log(LogType logType, string tag, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}: {1}", tag, S(message)); }
        public void Log(LogType logType, string tag, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}: {1}", tag, S(message)); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag, message);
        public void Log(string tag, object message, Object context) => Log(LogType.Log, tag, message, context);
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public class Debug
    {
        static readonly Logger s_logger = new Logger(new ConsoleLogHandler());
        public static ILogger unityLogger => s_logger;
        /// <summary>
        /// Always false in this stub, so code guarded by it never runs. Unity returns true in the
        /// Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        /// <summary>
        /// Here this only stores the flag, and ClearDeveloperConsole does nothing. In a development
        /// player, Unity shows, hides and clears its on-screen developer console through these
        /// members.
        /// </summary>
        public static bool developerConsoleVisible { get; set; }
        public static void ClearDeveloperConsole() { }

        public static void Log(object message) => s_logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => s_logger.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => s_logger.LogFormat(LogType.Log, format, args);
        public static void LogWarning(object message) => s_logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_logger.Log(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => s_logger.LogFormat(LogType.Warning, format, args);
        public static void LogError(object message) => s_logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_logger.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => s_logger.LogFormat(LogType.Error, format, args);
        public static void LogException(Exception exception) => s_logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_logger.LogException(exception, context);
        public static void LogAssertion(object message) => s_logger.Log(LogType.Assert, message);


    }
}
