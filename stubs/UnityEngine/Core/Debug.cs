// Stand-in for Unity's UnityEngine.Debug, ILogger/Logger and LogType: the log printed to the console with a prefix per level.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        public bool IsLogTypeAllowed(LogType t) => logEnabled && (t == LogType.Exception || t <= filterLogType);
        public void Log(LogType t, object message) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, null, "{0}", Str(message)); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag + ": " + Str(message));
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + Str(message));
        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + Str(message));
        public void LogFormat(LogType t, Object context, string format, params object[] args) { if (IsLogTypeAllowed(t)) logHandler.LogFormat(t, context, format, args); }
        public void LogException(Exception e) => LogException(e, null);
        public void LogException(Exception e, Object context) { if (logEnabled) logHandler.LogException(e, context); }

        static string Str(object o) => o == null ? "Null" : o is Object u && !u ? "null" : o.ToString();
    }

    sealed class ConsoleLogHandler : ILogHandler
    {
        static readonly object _lock = new object();

        /// <summary>
        /// The context object is dropped, so nothing of it reaches the console line; Unity uses the
        /// context to highlight the object in the Editor when the message is selected.
        /// </summary>
        public void LogFormat(LogType t, Object context, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(t, msg);
        }

        public void LogException(Exception e, Object context) => Write(LogType.Exception, e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);

        static void Write(LogType t, string msg)
        {
            string prefix = t == LogType.Log ? "[Log] " : t == LogType.Warning ? "[Warning] " : t == LogType.Exception ? "[Exception] " : t == LogType.Assert ? "[Assert] " : "[Error] ";
            lock (_lock) Console.WriteLine(prefix + msg);
        }
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger(new ConsoleLogHandler());
        /// <summary>
        /// Fixed at true in this stub; Unity gives true only in the Editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => true;

        static string Str(object o) => o == null ? "Null" : o.ToString();

        public static void Log(object message) => unityLogger.Log(LogType.Log, Str(message));
        public static void Log(object message, Object context) => unityLogger.LogFormat(LogType.Log, context, "{0}", Str(message));
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, Str(message));
        public static void LogWarning(object message, Object context) => unityLogger.LogFormat(LogType.Warning, context, "{0}", Str(message));
        public static void LogError(object message) => unityLogger.Log(LogType.Error, Str(message));
        public static void LogError(object message, Object context) => unityLogger.LogFormat(LogType.Error, context, "{0}", Str(message));
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);
        public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, null, format, args);
        public static void Assert(bool condition) { if (!condition) unityLogger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) unityLogger.Log(LogType.Assert, Str(message)); }

        /// <summary>
        /// DrawLine and DrawRay do nothing in this stub; Unity draws the line in the Editor's Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        /// <summary>
        /// Does nothing here; in the Editor, Unity pauses play mode.
        /// </summary>
        public static void Break() { }
    }
}
