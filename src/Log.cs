using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace PrideTo.IPRecord.Main
{
    /// <summary>
    /// The client's log: one file a day, client_yyyy-MM-dd.txt, in the client logs folder that the
    /// server data export collects; debug lines are written only while IsDebug is on.
    /// </summary>
    public static class Log
    {
        private static readonly Logger _logger;

        public static bool IsDebug { get; set; }

        static Log()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrideTo\\IPVideoRecord\\Client\\logs");
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, new FileTarget("file")
            {
                FileName = Path.Combine(dir, "client_${shortdate}.txt")
            });
            LogManager.Configuration = config;
            _logger = LogManager.GetLogger("Client");
        }

        public static void Debug(string message)
        {
            if (IsDebug)
                _logger.Debug(message);
        }

        public static void Info(string message) => _logger.Info(message);

        public static void Warn(string message) => _logger.Warn(message);

        public static void Error(string message) => _logger.Error(message);

        public static void LevelLog(LogLevel level, string message)
        {
            if (level != LogLevel.Debug || IsDebug)
                _logger.Log(level, message);
        }
    }
}
