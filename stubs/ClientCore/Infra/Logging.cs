// Stand-in for the vendor's client library: logging (silent, or to cm.log in the config folder when CM_LOG is set).
using System.IO;

namespace Codice.LogWrapper
{
    public interface ILog
    {
        bool IsDebugEnabled { get; }
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void ErrorFormat(string format, params object[] args);
        void Fatal(object message);
    }

    public static class LogManager
    {
        public static ILog GetLogger(string name)
        {
            return new Logger(name);
        }

        public static ILog GetLogger(Type type)
        {
            return new Logger(type == null ? "root" : type.Name);
        }

        /// <summary>The log file when CM_LOG is set (to a path, or to anything else for the config folder's cm.log).</summary>
        internal static string GetLogFile()
        {
            if (!mbLogFileResolved)
            {
                string value = Environment.GetEnvironmentVariable("CM_LOG");
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        mLogFile = value.Contains(Path.DirectorySeparatorChar)
                            ? value
                            : Codice.Client.Common.ConfigFileLocation.GetConfigFilePath("cm.log");
                    }
                    catch
                    {
                        mLogFile = null;
                    }
                }
                mbLogFileResolved = true;
            }
            return mLogFile;
        }

        internal static readonly object Lock = new object();
        static string mLogFile;
        static bool mbLogFileResolved;
    }

    class Logger : ILog
    {
        internal Logger(string name)
        {
            mName = name;
        }

        /// <summary>
        /// In this stub, debug output counts as enabled only when CM_LOG resolves to a log file,
        /// and there are no level settings, so either every level is written or none is.
        /// </summary>
        public bool IsDebugEnabled { get { return LogManager.GetLogFile() != null; } }

        public void Debug(object message) { Write("DEBUG", message); }
        public void DebugFormat(string format, params object[] args) { WriteFormat("DEBUG", format, args); }
        public void Info(object message) { Write("INFO", message); }
        public void InfoFormat(string format, params object[] args) { WriteFormat("INFO", format, args); }
        public void Warn(object message) { Write("WARN", message); }
        public void WarnFormat(string format, params object[] args) { WriteFormat("WARN", format, args); }
        public void Error(object message) { Write("ERROR", message); }
        public void ErrorFormat(string format, params object[] args) { WriteFormat("ERROR", format, args); }
        public void Fatal(object message) { Write("FATAL", message); }

        void WriteFormat(string level, string format, object[] args)
        {
            if (LogManager.GetLogFile() == null)
                return;
            string text;
            try
            {
                text = args == null || args.Length == 0 ? format : string.Format(format, args);
            }
            catch (FormatException)
            {
                text = format;
            }
            Write(level, text);
        }

        void Write(string level, object message)
        {
            string file = LogManager.GetLogFile();
            if (file == null)
                return;
            try
            {
                lock (LogManager.Lock)
                    File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3} - {4}{5}",
                        DateTime.Now, Environment.ProcessId, level, mName, message, Environment.NewLine));
            }
            catch
            {
            }
        }

        readonly string mName;
    }
}
