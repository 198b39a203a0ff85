/*
 * Gives each deriving class leveled logging that forwards to Logger.GlobalLogger, except LogFatal,
 * which goes through Logger.LogFatal. The formatting overloads build the text with string.Format
 * and then call the plain overload of the same name. LogTickTock throttles repeated notices per id
 * through one static table shared by every instance.
 */
namespace MqttSnUdpBridge
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Values rise with verbosity from Off (0) to All (8).
    /// </summary>
    public enum LogLevel
    {
        Off=0, Always=1, Fatal=2, Error=3, Warning=4, Info=5, Debug=6, Trace=7, All=8
    }

    public delegate void LogWriteDelegate(string msg);

    interface ILogHelper
    {
        void LogWriteLine(LogLevel level, string msg);
        
        void LogWrite(LogLevel level, string msg);
        
        /// <summary>
        /// The id lets periodic messages such as idle notices be tracked apart; serial uses 1 and
        /// UDP uses 0.
        /// </summary>
        void LogTickTock(LogLevel level, int id, string msg);

        void LogInfo(string msg);

        void LogWarning(string msg);

        void LogError(string msg);

        void LogFatal(string msg);

        void LogWriteLine(LogLevel level, string format, params object[] args);
        
        void LogWrite(LogLevel level, string format, params object[] args);
        
        void LogTickTock(LogLevel level, int id, string format, params object[] args);

        void LogInfo(string format, params object[] args);

        void LogWarning(string format, params object[] args);

        void LogError(string format, params object[] args);

        void LogFatal(string format, params object[] args);

        void LogHexDump(LogLevel level,string title,byte[] arr);
    }

    /// <summary>
    /// Base for the classes that log: every line goes through Logger.GlobalLogger, which keeps the
    /// lines at or below its configured level.
    /// </summary>
    public class LogHelper : ILogHelper
    {
        /// <summary>
        /// Each id's periodic notice goes out at most once in this many milliseconds.
        /// </summary>
        private const int TickTockPeriod = 5000;
        /// <summary>
        /// Static, so the throttle is shared by all instances; two objects using the same id hold
        /// each other back. Maps each id to the tick count of its last emitted notice.
        /// </summary>
        private static readonly Dictionary<int, long> lastTickTock = new Dictionary<int, long>();

        public void LogWriteLine(LogLevel level, string msg)
        {
            Logger.GlobalLogger.WriteLine(level, msg);
        }

        public void LogWrite(LogLevel level, string msg)
        {
            Logger.GlobalLogger.Write(level, msg);
        }

        public void LogTickTock(LogLevel level, int id, string msg)
        {
            // TickCount64 counts milliseconds since system start as a 64-bit value, so the
            // subtraction below does not wrap.
            long now = Environment.TickCount64;
            // Reader tasks of different devices log from their own threads, and Dictionary is not
            // safe for concurrent writes.
            lock (lastTickTock)
            {
                // Example: the first call for id 1 at 10000 finds no entry, records 10000 and
                // logs. A call at 13000 gives 3000 < 5000 and returns without updating. A call at
                // 15000 gives 5000, which is not less, so it logs and records 15000.
                if (lastTickTock.TryGetValue(id, out long last) && now - last < TickTockPeriod)
                    return;
                lastTickTock[id] = now;
            }
            // Written outside the lock so a slow logger does not hold up other ids' checks.
            LogWriteLine(level, msg);
        }

        public void LogInfo(string msg) { LogWriteLine(LogLevel.Info, msg); }

        public void LogWarning(string msg) { LogWriteLine(LogLevel.Warning, msg); }

        public void LogError(string msg) { LogWriteLine(LogLevel.Error, msg); }

        public void LogFatal(string msg) { Logger.LogFatal(msg); }

        public void LogWriteLine(LogLevel level, string format, params object[] args) { LogWriteLine(level, string.Format(format, args)); }

        public void LogWrite(LogLevel level, string format, params object[] args) { LogWrite(level, string.Format(format, args)); }

        public void LogTickTock(LogLevel level, int id, string format, params object[] args) { LogTickTock(level, id, string.Format(format, args)); }

        public void LogInfo(string format, params object[] args) { LogInfo(string.Format(format, args)); }

        public void LogWarning(string format, params object[] args) { LogWarning(string.Format(format, args)); }

        public void LogError(string format, params object[] args) { LogError(string.Format(format, args)); }

        public void LogFatal(string format, params object[] args) { LogFatal(string.Format(format, args)); }

        public void LogHexDump(LogLevel level, string title, byte[] arr)
        {
            // Each byte becomes two lowercase hex digits joined by spaces; for example, {0x0A,
            // 0xFF} gives "title: 0a ff".
            LogWriteLine(level, title + ": " + string.Join(" ", arr.Select(b => b.ToString("x2"))));
        }
    }
}
