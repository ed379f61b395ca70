using System;
using System.IO;
using System.Xml.Linq;

namespace Installer.InstallerUtil
{
    /// <summary>
    /// The install log: one line per call, from the level that setup.xml's LogOption names up,
    /// appended to the file it names. Without a LogOption nothing is written.
    /// </summary>
    public static class GlobalLog
    {
        public enum LogLevel
        {
            Debug,
            Warning,
            Error,
            Fatal,
            Emergency,
        }

        private static readonly object LogLock = new object();
        private static string _logFile;
        private static LogLevel _logLevel;

        /// <summary>
        /// Takes setup.xml's &lt;LogOption LogFile="..." LogLevel="..."/&gt;, or null for no log.
        /// Environment variables in LogFile are expanded.
        /// </summary>
        public static void SetLogOptionBySetupXml(XElement logOption)
        {
            lock (LogLock)
            {
                _logFile = logOption == null ? null : Environment.ExpandEnvironmentVariables((string)logOption.Attribute("LogFile"));
                _logLevel = logOption == null ? LogLevel.Debug : (LogLevel)Enum.Parse(typeof(LogLevel), (string)logOption.Attribute("LogLevel"));
            }
        }

        public static void Log(LogLevel level, string message, XElement attached = null)
        {
            Write(null, level, message, attached);
        }

        public static void Log(object sender, LogLevel level, string message, XElement attached = null)
        {
            Write(sender, level, message, attached);
        }

        public static void LogError(string format, params object[] args)
        {
            Write(null, LogLevel.Error, string.Format(format, args), null);
        }

        private static void Write(object sender, LogLevel level, string message, XElement attached)
        {
            lock (LogLock)
            {
                if (_logFile == null || level < _logLevel)
                {
                    return;
                }
                File.AppendAllText(_logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3} {4}{5}",
                    DateTime.Now,
                    level,
                    sender == null ? string.Empty : sender.GetType().Name,
                    message,
                    attached == null ? string.Empty : attached.ToString(SaveOptions.DisableFormatting),
                    Environment.NewLine));
            }
        }
    }
}
