namespace MqttSnUdpBridge
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes log lines to the console, and to the log file once OpenLogFile has run; a line is
    /// written when its level is at or below Setting.Level.
    /// </summary>
    public class Logger
    {
        public class LoggerSetting
        {
            public LogLevel Level { get; set; } = LogLevel.Info;
            public string Filename { get; set; }
        }

        public static Logger GlobalLogger { get; private set; } = new Logger();

        public readonly LoggerSetting Setting = new LoggerSetting();

        private readonly object writeLock = new object();
        private StreamWriter logFile;

        public static void GlobalLogger_Init(LogLevel level)
        {
            GlobalLogger.Setting.Level = level;
        }

        /// <summary>
        /// Logs the message and ends the process.
        /// </summary>
        public static void LogFatal(string msg)
        {
            GlobalLogger.WriteLine(LogLevel.Fatal, msg);
            Environment.Exit(1);
        }

        public void OpenLogFile()
        {
            lock (writeLock)
            {
                logFile?.Dispose();
                logFile = new StreamWriter(Setting.Filename, true) { AutoFlush = true };
            }
        }

        public void WriteLine(LogLevel level, string msg)
        {
            Write(level, msg + Environment.NewLine);
        }

        public void Write(LogLevel level, string msg)
        {
            if (level > Setting.Level)
                return;
            lock (writeLock)
            {
                Console.Write(msg);
                logFile?.Write(msg);
            }
        }
    }
}
