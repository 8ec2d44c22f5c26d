/*
 * Configures NLog once, in the static constructor, with a single file rule that every logger name
 * matches, and hands out one logger named Client. The wrapper methods all write through that
 * logger, and IsDebug widens or narrows the rule at run time.
 */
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
        private static readonly LoggingRule _rule;

        public static Logger Logger { get; }

        static Log()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrideTo\\IPVideoRecord\\Client\\logs");
            var config = new LoggingConfiguration();
            _rule = new LoggingRule("*", LogLevel.Info, LogLevel.Fatal, new FileTarget("file") { FileName = Path.Combine(dir, "client_${shortdate}.txt") });
            config.LoggingRules.Add(_rule);
            // Assigning the configuration replaces any NLog configuration already loaded.
            LogManager.Configuration = config;
            Logger = LogManager.GetLogger("Client");
        }

        public static bool IsDebug
        {
            get { return _rule.IsLoggingEnabledForLevel(LogLevel.Debug); }
            set
            {
                if (value)
                    _rule.EnableLoggingForLevel(LogLevel.Debug);
                else
                    _rule.DisableLoggingForLevel(LogLevel.Debug);
                // Loggers already created keep their old level checks until this call, so without
                // it the switch would not reach Logger.
                LogManager.ReconfigExistingLoggers();
            }
        }

        public static void Debug(string message) => Logger.Debug(message);

        public static void Info(string message) => Logger.Info(message);

        public static void Warn(string message) => Logger.Warn(message);

        public static void Error(string message) => Logger.Error(message);

        /// <summary>
        /// Levels the rule does not cover are dropped, for example Trace always, and Debug while
        /// IsDebug is off.
        /// </summary>
        public static void LevelLog(LogLevel level, string message) => Logger.Log(level, message);
    }
}
