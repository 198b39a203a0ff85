namespace MqttSnUdpBridge
{
    using System.Diagnostics;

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
}
